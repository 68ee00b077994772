using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Security.BR
{
    public class secUser_LoginProvidersBR : BusinessRulesBase<secUser_LoginProviders>
    {
        /// <summary>
        /// One shared instance, built with preventSecurity set to true.
        /// </summary>
        public static secUser_LoginProvidersBR Instance { get; } = new secUser_LoginProvidersBR(true);

        public secUser_LoginProvidersBR(bool preventSecurity)
        {
        }
    }
}
