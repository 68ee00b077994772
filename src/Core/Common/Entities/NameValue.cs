/*
 * Holds a pair made of a string name and a string value.
 */
namespace SOLLAVO.Core.Common.Entities
{
    public class NameValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
