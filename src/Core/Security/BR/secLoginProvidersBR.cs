/*
 * Login provider reads and writes through the base rules, via a static Instance built with true.
 */
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Security.BR
{
    public class secLoginProvidersBR : BusinessRulesBase<secLoginProvider>
    {
        public static secLoginProvidersBR Instance { get; } = new secLoginProvidersBR(true);

        public secLoginProvidersBR(bool preventSecurity)
        {
        }
    }
}
