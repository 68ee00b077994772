/*
 * Names two filter UI types: DropDownList (0) and AutoComplete (1).
 */
namespace SOLLAVO.Core.Api.Models
{
    public enum FilterUITypes
    {
        DropDownList,
        AutoComplete

    }
}
