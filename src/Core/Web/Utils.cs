using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SOLLAVO.Core.Security.BR;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Web
{
    public static class Utils
    {
        /// <summary>
        /// The route value of that name, else the query value, else null.
        /// </summary>
        public static string GetRouteDataOrQueryParam(ControllerContext controllerContext, string name)
        {
            var value = controllerContext.RouteData?.Values[name]?.ToString();
            if (string.IsNullOrEmpty(value) && controllerContext.HttpContext != null)
            {
                value = controllerContext.HttpContext.Request.Query[name].FirstOrDefault();
            }
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// The module whose domain is the request host, with its company; null when none.
        /// </summary>
        public static secModule GetDomainCompany(HttpContext httpContext)
        {
            var host = httpContext.Request.Host.Host;
            return secModulesBR.Instance.GetBy(p => p.DomainApp == host).FirstOrDefault();
        }
    }
}
