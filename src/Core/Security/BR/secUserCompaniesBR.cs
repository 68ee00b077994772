using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Security.BR
{
    public class secUserCompaniesBR : BusinessRulesBase<secUserCompany>
    {
        /// <summary>
        /// One shared instance, built with preventSecurity set to true.
        /// </summary>
        public static secUserCompaniesBR Instance { get; } = new secUserCompaniesBR(true);

        public secUserCompaniesBR(bool preventSecurity)
        {
        }
    }
}
