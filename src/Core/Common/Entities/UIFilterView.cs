/*
 * Declares a class with no members, so instances carry no state.
 */
namespace SOLLAVO.Core.Common.Entities
{
    public class UIFilterView
    {
    }
}
