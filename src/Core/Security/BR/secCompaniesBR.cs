/*
 * Company store access through the base rules; Caching and others use its static Instance.
 */
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Security.BR
{
    public class secCompaniesBR : BusinessRulesBase<secCompany>
    {
        public static secCompaniesBR Instance { get; } = new secCompaniesBR(true);

        public secCompaniesBR(bool preventSecurity)
        {
        }
    }
}
