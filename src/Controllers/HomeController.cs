/*
 * Answers GET Index by redirecting to the HomeAppPath of the allowed module whose DomainApp
 * matches the request host, or else returning the plain text ok. Allowed modules are fetched on a
 * cache miss and stored globally under domains-app for later requests.
 */
using Microsoft.AspNetCore.Mvc;
using SOLLAVO.Core.Security.BusinessObjects;
using System.Collections.Generic;
using System.Linq;


namespace SOLLAVO.Core.Api.Controllers
{
    public class HomeController : Microsoft.AspNetCore.Mvc.Controller
    {
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public IActionResult Index()
        {
            var domainsApps = SOLLAVO.Core.Cache.Caching.GetFromGlobal("domains-app");



            List<secModule> domainListApp;


            if (domainsApps == null)
            {
                var modulesBR = new SOLLAVO.Core.Security.BR.secModulesBR(true);

                domainListApp = modulesBR.GetBy(p => p.IsAllowed == true);
                SOLLAVO.Core.Cache.Caching.SetToGlobal(domainListApp, "domains-app");
            }
            else
            {
                // The cast throws unless the cached value is a List of secModule.
                domainListApp = (List<secModule>)domainsApps;
            }

            

            var host = Request.Host.Host;


            // Compared without the port; the first match wins when domains repeat.
            var modulesDomain = domainListApp.FirstOrDefault(p => p.DomainApp == host);

            // A matched module with no home path answers as any other host.
            if (modulesDomain != null && !string.IsNullOrEmpty(modulesDomain.HomeAppPath))
            {
                return Redirect(modulesDomain.HomeAppPath ?? "");
            }
            

            return Content("ok");
        }


    }
}
