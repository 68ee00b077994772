using System.Linq;
using SOLLAVO.Core.My;
using SOLLAVO.Core.Security.BR;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Security
{
    public class Permissions
    {
        /// <summary>
        /// True when the user holds a role in the module for the request's company.
        /// </summary>
        public bool IsAllowed(secUser user, string moduleKey, string businessObjectKey, string action, ContextRequest contextRequest)
        {
            var guidCompany = contextRequest.Company.GuidCompany;
            return secUserCompaniesBR.Instance.GetBy(p => p.GuidUser == user.GuidUser && p.GuidCompany == guidCompany
                && p.GuidRole != null && p.secModule.ModuleKey == moduleKey).Any();
        }
    }
}
