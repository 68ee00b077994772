using System.Linq;
using Microsoft.AspNetCore.Http;
using SOLLAVO.Core.Entities;
using SOLLAVO.Core.Security.BR;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Api
{
    /// <summary>
    /// Finds the user that an API call's token belongs to.
    /// </summary>
    public class MyAPIAuthorizeFilter
    {
        /// <summary>
        /// The active user whose Token is the body's token, else the request's bearer token; null
        /// when there is none.
        /// </summary>
        public secUser GetUserAuthorized(ApiWrapper data, HttpRequest request, string reason)
        {
            var token = data?.Token;
            var header = request?.Headers.Authorization.ToString();
            if (string.IsNullOrEmpty(token) && header != null && header.StartsWith("Bearer "))
            {
                token = header.Substring("Bearer ".Length).Trim();
            }
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            return secUsersBR.Instance.GetBy(p => p.Token == token && !p.InactiveByCode).FirstOrDefault();
        }
    }
}
