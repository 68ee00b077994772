/*
 * Module store access through the base rules; Caching finds modules by key through Instance.
 */
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Security.BR
{
    public class secModulesBR : BusinessRulesBase<secModule>
    {
        public static secModulesBR Instance { get; } = new secModulesBR(true);

        public secModulesBR(bool preventSecurity)
        {
        }
    }
}
