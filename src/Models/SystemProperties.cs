/*
 * Enumerates ten system properties, from CreatedDate as 0 through SizeBytes as 9, by declaration
 * order.
 */
namespace SOLLAVO.Core.Api.Models
{
    public enum SystemProperties
    {
        CreatedDate,
        CreatedUser,
        UpdatedDate,
        UpdatedUser,
        Deleted,
        Company,
        Identifier,
        GlobalUser,
        CompanyUser,
        SizeBytes
    }
}
