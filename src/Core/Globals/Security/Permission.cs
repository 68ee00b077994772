using SOLLAVO.Core.My;
using SOLLAVO.Core.Security;

namespace SOLLAVO.Core.Globals.Security
{
    public class Permission
    {
        /// <summary>
        /// The check of <see cref="Permissions.IsAllowed"/> for the request's user; false without one.
        /// </summary>
        public bool IsAllowed(string action, string businessObjectKey, string moduleKey, ContextRequest contextRequest)
        {
            return contextRequest?.User != null && new Permissions().IsAllowed(contextRequest.User, moduleKey, businessObjectKey, action, contextRequest);
        }
    }
}
