/*
 * A named custom parameter holding a value of any type.
 */
namespace SOLLAVO.Core.My
{
    public class CustomParam
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
