/*
 * Reads and writes the user-company-module link rows; Notification updates their NewNotifications
 * count through Instance.
 */
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Security.BR
{
    public class secModuleUserCompaniesBR : BusinessRulesBase<secModuleUserCompany>
    {
        public static secModuleUserCompaniesBR Instance { get; } = new secModuleUserCompaniesBR(true);

        public secModuleUserCompaniesBR(bool preventSecurity)
        {
        }
    }
}
