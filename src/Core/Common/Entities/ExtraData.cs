/*
 * Pairs a property name with an arbitrary data object for it.
 */
namespace SOLLAVO.Core.Common.Entities
{
    public class ExtraData
    {
        public string PropertyName { get; set; }
        public object Data { get; set; }
    }
}
