using SOLLAVO.Core.My;

namespace SOLLAVO.Core.Web
{
    public static class Urls
    {
        /// <summary>
        /// Scheme, host and path base of the request, as in "https://host:5001/base".
        /// </summary>
        public static string GetSiteRoot(ContextRequest contextRequest)
        {
            var request = contextRequest.HttpContext.Request;
            return request.Scheme + "://" + request.Host + request.PathBase;
        }
    }
}
