/*
 * Holds one name and value pair, both stored as plain strings.
 */
namespace SOLLAVO.Core.Api.Models
{
    public class CustomProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
