/*
 * Serves a family of REST endpoints over one model type. Each public POST action follows the same
 * steps: it decides whether the call is allowed, builds a ContextRequest holding the user,
 * company, module and wrapper options, and puts the user and company into HttpContext.Items. It
 * then hands the work to a protected virtual hook, whose base version returns empty content or
 * null so that a derived controller can supply the real work. A call is allowed either by the
 * OnAuthorizationBase override or by the user that GetUserAuthorized finds for the wrapper.
 * GetModel and Get also need a read ("r") permission, which they keep in the global cache for each
 * user, company and AppKey. GetByJsonBase is the shared list helper: it runs GetByForShow,
 * shortens long list values, hides properties the caller did not ask for, and wraps the JSON in a
 * status/data envelope unless a hook has left its own response in HttpContext.Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SOLLAVO.Core.Api.Models;
using SOLLAVO.Core.Common.Entities;
using SOLLAVO.Core.DAL;
using SOLLAVO.Core.Entities;
using SOLLAVO.Core.My;
using SOLLAVO.Core.Security.BR;
using SOLLAVO.Core.Security.BusinessObjects;
using SOLLAVO.Core.Web;
using SOLLAVO.Core.Security;
using Formatting = Newtonsoft.Json.Formatting;
using System.Web;
using SOLLAVO.Core.Api;
using Newtonsoft.Json;


namespace SOLLAVO.Core.Api.Controllers 
{
    /// <summary>
    /// TModel must be a reference type. Delete builds TModel instances with
    /// Activator.CreateInstance and casts them to IMyModel, so a model used with ItemKeys needs a
    /// public parameterless constructor and that interface, or the catch turns the failure into an
    /// error reply.
    /// </summary>
    [ApiController]
    public abstract class ControllerBase<TModel> : ControllerBase where TModel : class
    {

        /// <summary>
        /// Returns the display-form UI model from GetContextModel when the caller is allowed by the
        /// hook, or is a token user with a CompanyId who holds read permission for the AppKey in
        /// that company.
        /// </summary>
        [HttpPost]
        [Route("[action]")]
        public ActionResult GetModel(ApiWrapper data)
        {
            
            // The base hook returns null, which counts as not allowed here, so without an override
            // the token path alone decides.
            var isAllowed = OnAuthorizationBase(new AuthorizationEventArgs() { Request = this.Request, Wrapper = data });
            var allow = isAllowed.HasValue ? isAllowed.Value : false;
            // GetByJsonBase reads IsRESTRequest to decide whether to hide properties the caller
            // did not ask for.
            IsRESTRequest = true;

            SOLLAVO.Core.Security.BusinessObjects.secUser user = null;
            string message = null;

            // The token lookup runs only when the hook refused or gave no answer. With allow true,
            // user stays null, and each later use of user sits under a !allow guard.
            if (!allow) 
            {
                user = this.GetUserAuthorized(data, message);
            }

            if (allow || user != null)
            {
                // Collects the user and company ids for the log entry and the
                // "not-allowed-in-company" reply. It stays empty when the hook allowed the call.
                var resultError = new StringBuilder();

                if (!allow) 
                {
                    resultError.Append("GuidUser:" + user.GuidUser.ToString());
                    resultError.Append("|GuidCompany:" + data.CompanyId);
                    
                }
                // A token caller must send CompanyId. A caller allowed by the hook may leave it
                // out, and then no company is set on the context.
                if (allow || !string.IsNullOrEmpty(data.CompanyId))
                { 
                    try
                    { 
                        secCompany company = null;

                        var contextReq = GetContextRequest();

                        // A body without AppKey falls back to the "area" route value or query
                        // parameter, so the module can still be resolved.
                        if (string.IsNullOrEmpty(data.AppKey))
                        {
                            data.AppKey = Web.Utils.GetRouteDataOrQueryParam(ControllerContext, "area");
                        }

                        if (!string.IsNullOrEmpty(data.AppKey))
                        {
                            contextReq.Module = Cache.Caching.SystemObjects.GetModuleByKey(data.AppKey); 
                        }

                        
                        // For a token caller, Guid.Parse rejects a CompanyId that is not a GUID
                        // with a FormatException. The catch below turns that into an "exception"
                        // reply.
                        if (!allow)
                        {
                            contextReq.User = user;

                            Guid guidCompany = Guid.Parse(data.CompanyId);

                            // contextReq.Company holds an empty secCompany while GetCompany runs,
                            // and the lookup result replaces it right after.
                            contextReq.Company = new secCompany();
                            company = Cache.Caching.SystemObjects.GetCompany(data.CompanyId, contextReq);
                            
                            // The user and company are written both to contextReq and to its
                            // CurrentContext, so code reading either place sees the same pair.
                            contextReq.CurrentContext.User = user;
                            contextReq.CurrentContext.Company = company;
                            contextReq.Company = company; 
                        }
                        else 
                        {
                            // A caller allowed by the hook has no token user. When it sends a
                            // CompanyId it gets a placeholder secUser with no identity, so
                            // downstream code still finds a user object.
                            Guid? guidCompany = null;
                            if (!string.IsNullOrEmpty(data.CompanyId))
                            {
                                guidCompany = Guid.Parse(data.CompanyId);
                            }

                            if (guidCompany != null)
                            {
 
                                contextReq.User = new secUser();

                                company = Cache.Caching.SystemObjects.GetCompany(data.CompanyId, contextReq);
                                
                                contextReq.CurrentContext.User = new secUser();
                                contextReq.CurrentContext.Company = company;
                                contextReq.Company = company;
                            }
                        }

                        contextReq.OverrideApp = data.OverrideAppNameKey;
                        contextReq.IsApiRequest = true;
                        // Other code running in the same request reads the resolved pair from
                        // these two Items, and whatever contextReq holds at this point is stored.
                        HttpContext.Items["user"] = contextReq.User;
                        HttpContext.Items["company"] = contextReq.Company;
                        
                        var permissions = new Permissions();
                        object cachedAllowed = null;
                        var allowed = false;

                        // The read permission is cached under "allowed" + user guid + "_" +
                        // company guid + "_" + AppKey. For user U, company C and AppKey "crm" the
                        // key is "allowedU_C_crm". Later calls with that key reuse the stored bool
                        // and do not ask Permissions again. If no company was found, reading
                        // company.GuidCompany throws, and the catch answers "exception".
                        if (!allow)
                        {
                            var keyPermissions = "allowed" + user.GuidUser.ToString() + "_" + company.GuidCompany.ToString() + "_" + data.AppKey;
                            cachedAllowed = Cache.Caching.GetFromGlobal(keyPermissions);

                            if (cachedAllowed == null)
                            {
                                allowed = permissions.IsAllowed(user, data.AppKey, null, "r", contextReq);
                                Cache.Caching.SetToGlobal(allowed, keyPermissions);
                            }
                            else
                            {
                                // The cached object was stored from a bool just above, so the
                                // unboxing cast matches it.
                                allowed = (bool) cachedAllowed;
                            }
                        }


                        if (allow || allowed)
                        {
                            // Because TModel is a class, default(TModel) is null, so
                            // GetContextModel gets no model instance and builds the form model by
                            // itself.
                            var uiModel = GetContextModel(UIModelContextTypes.DisplayForm, default(TModel));
                            return ResolveApiResponse("success", "", "", uiModel);
                        }
                        else
                        {
                            // A token caller refused in this company is logged with its ids, and
                            // the same ids return in the info field.
                            EventLog.Error(resultError.ToString(), contextReq);
                            return Json(new { status = "error", message = "not-allowed-in-company",  info = resultError.ToString()});
                        }
                    }
                    catch(Exception ex)
                    {
                        // Every failure inside the try, such as a bad GUID, a missing company or a
                        // hook exception, ends here with the full exception text in info.
                        return Json(new { status = "error", message = "exception",  info = ex.ToString()});
                    }
                }
                else
                {
                    return Json(new { status = "error", message = "companyid-not-defined" });
                }
            }
            else
            {
                return Json(new { status = "error", info = message, message = "credentials-or-token-not-valid" });
            }
        }       

        /// <summary>
        /// This method is protected, so ASP.NET Core does not expose it as an action despite its
        /// attributes. It answers success with data true, whatever the wrapper holds.
        /// </summary>
        [HttpPost]
        [Route("[action]")]
        protected ActionResult ExistsModelChanges(ApiWrapper data)
        {
            
            return ResolveApiResponse("success", "", "", true);

            
        }
        
        /// <summary>
        /// Count hook that GetCount calls with the filter and the built context. The base answers
        /// the text "0".
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiGetByCount(string query, ContextRequest contextRequest)
        {
            return Content("0");
        }
        
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiGetByCount(string query)
        {
            return Content("0");
        }
        


        /// <summary>
        /// Counts the records that match QueryFilter through ApiGetByCount. Unlike GetModel, it
        /// always looks up the token user, needs a CompanyId even when the hook allowed the call,
        /// and does no Permissions check.
        /// </summary>
        [HttpPost]
        [Route("[action]")]
        public ActionResult GetCount(ApiWrapper data)
        {
            
            var isAllowed = OnAuthorizationBase(new AuthorizationEventArgs() { Request = this.Request, Wrapper = data });
            var allow = isAllowed.HasValue ? isAllowed.Value : false;
            IsRESTRequest = true;
            HttpContext.Items["IsApiRequest"] = true;

            secUsersBR usBR = new secUsersBR(true);
            SOLLAVO.Core.Security.BusinessObjects.secUser user = null;
            // message becomes the info of the v=2 reply. It is passed without ref or out, so the
            // reply carries the value set here.
            var message = "";
            {
                user = GetUserAuthorized(data, message);
            }

            if (allow || user != null)
            {   
                
                // Without a CompanyId the call falls through to the not-authorized reply, even for
                // a caller the hook allowed.
                if (!string.IsNullOrEmpty(data.CompanyId))
                { 
                    try
                    { 
                        IsRESTRequest = true;
   
                        Guid guidCompany = Guid.Parse(data.CompanyId);
                        var contextReq = GetContextRequest();
                        contextReq.IsApiRequest = true;

                        if (string.IsNullOrEmpty(data.AppKey))
                        {
                            data.AppKey = Web.Utils.GetRouteDataOrQueryParam(ControllerContext, "area");
                        }

                        if (!string.IsNullOrEmpty(data.AppKey))
                        {
                            contextReq.Module = Cache.Caching.SystemObjects.GetModuleByKey(data.AppKey); 
                        }
                         
                        contextReq.User = user;
                        // Putting the wrapper on the context gives downstream hooks the whole
                        // request body, not just the fields copied over.
                        contextReq.ApiWrapper = data;
                        
                        secCompany company = Cache.Caching.SystemObjects.GetCompany(data.CompanyId, contextReq);
                        
                        contextReq.FreeText = data.FreeText;
                        contextReq.OverrideApp = data.OverrideAppNameKey;
                        contextReq.Company = company;
                        contextReq.UseMode = data.Usemode;
                        HttpContext.Items["user"] = contextReq.User;
                        HttpContext.Items["company"] = contextReq.Company;

                        // A missing filter becomes an empty string, so ApiGetByCount never
                        // receives null.
                        if (data.QueryFilter == null)
                        {
                            data.QueryFilter = "";
                        }

                        
                        // The built context is kept on the controller as well as passed to the
                        // hook.
                        ContextRequest = contextReq;

                        return ApiGetByCount(data.QueryFilter, contextReq);
                    }
                    catch(Exception ex)
                    {
                        return Json(ex.ToString());
                    }
                }
            }
            // The query value v=2 selects the structured ResolveApiResponse error. Any other
            // value, or none, gets a bare JSON string.
            if (Request.Query["v"].ToString() == "2")
            {
                return ResolveApiResponse("error", "not-authorized", message, null);
            }
            else
            {
                return Json("Not authorized");
            }
        }  
        
        
        /// <summary>
        /// Create calls this hook when the wrapper carries a single Item. The base answers empty
        /// content.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiCreateGen(ApiWrapperCreate<TModel> wrap, ContextRequest contextRequest)
        {
            return Content("");
        }
        
        /// <summary>
        /// Create calls this hook when Item is null, to handle the bulk case. It may leave an
        /// ApiWrapperResponse in HttpContext.Items["api-response"] for Create to return.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiCreateBulkGen(ApiWrapperCreate<TModel> wrap, ContextRequest contextRequest)
        {
            return Content("");
        }
        
        /// <summary>
        /// Update passes every item to this hook, with Item added when Items was empty. The base
        /// answers empty content.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiUpdateGen(List<TModel> model, ContextRequest contextRequest)
        {
            return Content("");
        }
        
        /// <summary>
        /// Delete passes this hook the Items list, which includes models built from ItemKeys. The
        /// base answers empty content.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiDeleteGen(List<TModel> model, ContextRequest contextRequest)
        {
            return Content("");
        }

        
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiGetByJson(string filter, int? pageSize, int? page, string orderBy, string orderDir, object[] extraParams)
        {
            return Content("");
        }
        /// <summary>
        /// Get calls this overload for filtered, paged lists, with SortBy as orderBy and the built
        /// context.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiGetByJson(string filter, int? pageSize, int? page, string orderBy, string orderDir, ContextRequest contextRequest, object[] extraParams)
        {
            return Content("");
        }
        
        /// <summary>
        /// Returning true lets a call go through without a token user. In GetModel, CustomMethod
        /// and Get it also skips the company and permission checks for token callers. False or null
        /// leaves the choice to the token path. Delete and Update never call it.
        /// </summary>
        protected virtual bool? OnAuthorizationBase(AuthorizationEventArgs e)
        { 
            return default(bool?);
        }
        
        
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiCustomMethod(ApiWrapper wrap, ContextRequest contextRequest)
        {
            return Content("");
        }
        
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiGetByKeyJson(string id)
        {
            return Content("");
        }
        
        /// <summary>
        /// Get calls this overload when the wrapper has an ItemKey, passing the key as a string.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual ActionResult ApiGetByKeyJson(string id, ContextRequest contextRequest)
        {
            return Content("");
        }
        


        /// <summary>
        /// Creates one item or a batch. Neither a CompanyId nor a Permissions check is needed here:
        /// without a CompanyId the context simply carries a null company.
        /// </summary>
        [HttpPost]
        [Route("[action]")]
        public ActionResult Create(ApiWrapperCreate<TModel> data)
        {
            Microsoft.AspNetCore.Http.HttpRequest req = this.ControllerContext.HttpContext.Request;
            var allow = false;

            // The hook runs twice with the same kind of arguments, once for HasValue and once for
            // Value, so an override with side effects is called twice per request.
            allow = OnAuthorizationBase(new AuthorizationEventArgs() { Request = req, Wrapper = data }).HasValue ? 
                OnAuthorizationBase(new AuthorizationEventArgs() { Request = req, Wrapper = data }).Value : false ;

            IsRESTRequest = true;
            HttpContext.Items["IsApiRequest"] = true;
            string message = null;
            // Here the token lookup runs whatever the hook answered, so user can be set even when
            // allow is true.
            SOLLAVO.Core.Security.BusinessObjects.secUser user = GetUserAuthorized(data, message);
            secUsersBR usBR = new secUsersBR(true);

            if (allow || user != null)
            {
                var resultError = new StringBuilder();
                if (!allow)
                {
                    resultError.Append("GuidUser:" + user.GuidUser.ToString());
                    resultError.Append("|GuidCompany:" + data.CompanyId);
                    resultError.Append("|Token:" + data.Token);
                }
                
                try
                {
                    IsRESTRequest = true;
                            
                    secCompany company = null;
                    var contextReq = GetContextRequest();
                            
                    if (string.IsNullOrEmpty(data.AppKey))
                    {
                        data.AppKey = Web.Utils.GetRouteDataOrQueryParam(ControllerContext, "area");
                    }
                    
                    if (!string.IsNullOrEmpty(data.AppKey))
                    {
                        contextReq.Module = Cache.Caching.SystemObjects.GetModuleByKey(data.AppKey);   
                    }
                            
                    contextReq.User = user;
                            
                    // Only null skips the lookup; an empty CompanyId is still passed to
                    // GetCompany.
                    if (data.CompanyId != null)
                    {
                        company = Cache.Caching.SystemObjects.GetCompany(data.CompanyId, contextReq);
                    }
                 
                    contextReq.ApiWrapper = data;                                
                    contextReq.OverrideApp = data.OverrideAppNameKey;
                    contextReq.UseMode = data.Usemode;
                    contextReq.Company = company;

                    contextReq.IsApiRequest = true;
                    HttpContext.Items["user"] = contextReq.User;
                    HttpContext.Items["company"] = contextReq.Company;
                    HttpContext.Items["IsApiRequest"] = true;
                    
                    // A single Item goes to ApiCreateGen. Otherwise the bulk hook runs, and any
                    // ApiWrapperResponse it left in Items is returned instead of the plain success
                    // object.
                    if (data.Item != null)
                    {
                        return ApiCreateGen(data, contextReq);
                    }
                    else
                    {
                        var res = ApiCreateBulkGen(data, contextReq);
                        object oresponse = HttpContext.Items["api-response"];
                        
                        if (oresponse != null)
                        {
                            
                            var apiResponse = (ApiWrapperResponse)oresponse;
                            // The stored response is cleared before it is returned, so later code
                            // in the same request does not pick it up again.
                            HttpContext.Items["api-response"] = null;

                            return Json(apiResponse);
                        }
                        
                        return Json(new { status = "success" });
                    }
                }
                catch(Exception ex)
                {
                    return ResolveApiResponse("error", "exception", ex.ToString(), null);
                }
            }
            else
            {
                return ResolveApiResponse("error", "not-authorized", message, null);
            }
        }

        /// <summary>
        /// Calls, by name, a method the derived controller declares. A token caller needs a
        /// CompanyId and a Permissions grant whose right is the MethodName itself, not "r".
        /// </summary>
        [HttpPost]
        [Route("[action]")]
        public ActionResult CustomMethod(ApiWrapper<TModel> data)
        { 
            var isAllowed = OnAuthorizationBase(new AuthorizationEventArgs() { Request = Request, Wrapper = data });
            var allow = isAllowed.HasValue ? isAllowed.Value : false;

            IsRESTRequest = true;
            secUsersBR usBR = new secUsersBR(true);
            SOLLAVO.Core.Security.BusinessObjects.secUser user = null;
            string message = null;
            
            if (!allow) 
            {
                user = GetUserAuthorized(data, message);
            }

            if (allow || user != null)
            {   
                if (allow || !string.IsNullOrEmpty(data.CompanyId))
                { 
                    try
                    {

                        secCompany company = null;
                        var contextReq = GetContextRequest();

                        contextReq.FreeText = data.FreeText;

                        if (string.IsNullOrEmpty(data.AppKey))
                        {
                            data.AppKey = Web.Utils.GetRouteDataOrQueryParam(ControllerContext, "area");
                        }
                        
                        if (!string.IsNullOrEmpty(data.AppKey))
                        {
                            contextReq.Module = Cache.Caching.SystemObjects.GetModuleByKey(data.AppKey); 
                        }

                        if (!allow)
                        {
                            Guid guidCompany = Guid.Parse(data.CompanyId);
                            // Here the company is read straight from secCompaniesBR by
                            // GuidCompany, taking the first match or null, rather than from the
                            // cache that the other actions use.
                            company = secCompaniesBR.Instance.GetBy(p => p.GuidCompany == guidCompany).FirstOrDefault();
                            
                            contextReq.Company = company;
                            contextReq.User = user;
                            HttpContext.Items["user"] = contextReq.User;
                            HttpContext.Items["company"] = contextReq.Company;

                            // A refused permission ends the call before any reflection takes
                            // place.
                            if (!new Permissions().IsAllowed(user, data.AppKey, null, data.MethodName, contextReq))
                            {
                                return Json(new { status = "error", message = "not-allowed-in-company" });
                            }
                        }

                        // DeclaredOnly with Public and Instance limits the match to public
                        // instance methods declared on the concrete controller class itself, so
                        // methods of base classes cannot be reached. The method must take
                        // (wrapper, ContextRequest). A missing method raises
                        // MissingMethodException. An exception thrown by the method arrives
                        // wrapped in TargetInvocationException, and the catch returns both as
                        // plain text.
                        var methodExec = GetType().InvokeMember(data.MethodName, 
                                    BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly, 
                                    null, this, new object[] { data, contextReq });

                        // A method that returns something other than an ActionResult makes this
                        // cast throw, and the reply is then the exception text.
                        return (ActionResult)methodExec;
                    }
                    catch(Exception ex)
                    {
                        return Content(ex.ToString());
                    }
                }

            }
            return ResolveApiResponse("error", "not-authorized", message, null);

        }

        /// <summary>
        /// Reads one item by ItemKey, or a filtered page of items, after the same checks as
        /// GetModel: hook approval, or a token user with a CompanyId and a cached read permission.
        /// </summary>
        [HttpPost]
        [Route("[action]")]
        public ActionResult Get([FromBody]ApiWrapper<TModel> data)
        {
            Microsoft.AspNetCore.Http.HttpRequest req = ControllerContext.HttpContext.Request;

            var isAllowed = OnAuthorizationBase(new AuthorizationEventArgs() { Request = req, Wrapper = data });
            var allow = isAllowed.HasValue ? isAllowed.Value : false;
            IsRESTRequest = true;

            HttpContext.Items["IsApiRequest"] = true;

            string message = null;
            // Here the lookup runs even when the hook allowed the call, so a caller the hook
            // allowed may still carry a real token user.
            SOLLAVO.Core.Security.BusinessObjects.secUser user = GetUserAuthorized(data, message);

            if (allow || user != null)
            {   
                var resultError = new StringBuilder();

                if (!allow)
                {
                    resultError.Append("GuidUser:" + user.GuidUser.ToString());
                    resultError.Append("|GuidCompany:" + data.CompanyId);
                }

                if (allow || !string.IsNullOrEmpty(data.CompanyId))
                {   
                    try
                    {
            
                        secCompany company = null;
                        var contextReq = GetContextRequest();
                        contextReq.ApiWrapper = data;
                        contextReq.FreeText = data.FreeText;
                        contextReq.UseMode = data.Usemode;
                        contextReq.OverrideApp = data.OverrideAppNameKey;

                        if (string.IsNullOrEmpty(data.AppKey))
                        {
                            data.AppKey = Web.Utils.GetRouteDataOrQueryParam(ControllerContext, "area");
                        }
                        
                        if (!string.IsNullOrEmpty(data.AppKey))
                        {
                            contextReq.Module = Cache.Caching.SystemObjects.GetModuleByKey(data.AppKey); 
                        }

                        if (!allow)
                        {
                            contextReq.User = user;

                            Guid guidCompany = Guid.Parse(data.CompanyId);
                            company = Cache.Caching.SystemObjects.GetCompany(data.CompanyId, contextReq);
                            contextReq.Company = company; 
                            // GetContextRequest may leave CurrentContext null, so one is created
                            // before the user and company are set on it.
                            if (contextReq.CurrentContext == null)
                            {
                                contextReq.CurrentContext = new CurrentContextInfo();
                            }
                            contextReq.CurrentContext.User = user;
                            contextReq.CurrentContext.Company = company;
                        }
                        else 
                        {
                            Guid? guidCompany = null;
                            if (!string.IsNullOrEmpty(data.CompanyId))
                            {
                                guidCompany = Guid.Parse(data.CompanyId);
                            }

                            if (guidCompany != null)
                            {

                                // The real token user is used when one was found. A placeholder
                                // secUser is used only when none was found.
                                contextReq.User = user != null ? user : new secUser();  

                                company = Cache.Caching.SystemObjects.GetCompany(data.CompanyId, contextReq);
                                
                                
                                if (contextReq.CurrentContext == null)
                                {
                                    contextReq.CurrentContext = new CurrentContextInfo();
                                }
                                contextReq.CurrentContext.User = user != null ? user : new secUser();
                                contextReq.CurrentContext.Company = company;
                                contextReq.Company = company;
                                contextReq.OverrideApp = data.OverrideAppNameKey;
                            }

                        }
                    
                        HttpContext.Items["user"] = contextReq.User;
                        HttpContext.Items["company"] = contextReq.Company;
                        contextReq.IsApiRequest = true;
                        
                        ContextRequest = contextReq;

                        var permissions = new Permissions();
                        object cachedAllowed = null;
                        var allowed = false;

                        if (!allow)
                        {
                            var keyPermissions = "allowed" + user.GuidUser.ToString() + "_" + company.GuidCompany.ToString() + "_" + data.AppKey;
                            cachedAllowed = Cache.Caching.GetFromGlobal(keyPermissions);

                            if (cachedAllowed == null)
                            {
                                allowed = permissions.IsAllowed(user, data.AppKey, null, "r", contextReq);
                                Cache.Caching.SetToGlobal(allowed, keyPermissions);
                            }
                            else
                            {
                                allowed = (bool) cachedAllowed;
                            }
                        }

                        // A fresh CustomQuery resets SpecificProperties for each call, so only
                        // this request's Fields list is used.
                        contextReq.CustomQuery = new Core.My.CustomQuery();

                        if (allow || allowed)
                        {
                            
                            // Fields are split on commas, "Id" is skipped and duplicates are
                            // dropped, keeping their order. For example "Name,Id,Name,Code" gives
                            // ["Name","Code"]. Entries are not trimmed, so " Code" counts as a
                            // separate name.
                            if (!string.IsNullOrEmpty(data.Fields))
                            {
                                var splittedFields = data.Fields.Split(',');
                                for (var i = 0; i < splittedFields.Length; i++)
                                {
                                    string prop = splittedFields[i];

                                    if (prop != "Id")
                                    {
                                        if (!contextReq.CustomQuery.SpecificProperties.Exists(sp => sp == prop))
                                        {
                                            contextReq.CustomQuery.SpecificProperties.Add(prop);
                                        }
                                    }
                                }
                            }

                            // SortBy is set on CustomQuery.OrderBy and also passed as the orderBy
                            // argument of ApiGetByJson.
                            contextReq.CustomQuery.OrderBy = data.SortBy;
                            contextReq.CustomQuery.IncludeDeleted = data.IncludeDeleted;

                            // An ItemKey selects the single-item hook. Without one, the paged list
                            // hook runs with PageSize, Page, the sort settings and ExtraParams.
                            if (data.ItemKey != null)
                            {
                                return ApiGetByKeyJson(data.ItemKey.ToString(), contextReq);
                            }
                            else
                            {
                                if (data.QueryFilter == null)
                                {
                                    data.QueryFilter = "";
                                }
                                return ApiGetByJson(data.QueryFilter, data.PageSize, data.Page, data.SortBy, data.SortDirection, contextReq, data.ExtraParams);
                            }
                             
                        }
                        else
                        {
                            EventLog.Error(resultError.ToString(), contextReq);
                            return Json(new { status = "error", message = "not-allowed-in-company", info = resultError.ToString()});
                        }
                    }
                    catch(Exception ex)
                    {
                        return Json(new { status = "error", message = "exception", info = ex.ToString()});
                    }
                }
                else
                {
                    return Json(new { status = "error", message = "companyid-not-defined" });
                }

                
                     
            }
            else
            {
                return Json(new { status="error", message = "credentials-or-token-not-valid", info = message});
            }
        }        

        /// <summary>
        /// Deletes by token user and CompanyId only: the hook is not consulted and no Permissions
        /// check runs, so a caller with no token user is refused.
        /// </summary>
        [HttpPost]
        [Route("[action]")]
        public ActionResult Delete([FromBody]ApiWrapper<TModel> data)
        {
            secUsersBR usBR = new secUsersBR(true);
            string message = null;
            SOLLAVO.Core.Security.BusinessObjects.secUser user = GetUserAuthorized(data, message);
            
            if (user != null && !string.IsNullOrEmpty(data.CompanyId))
            {
                try
                {
                    IsRESTRequest = true;
   
                    Guid guidCompany = Guid.Parse(data.CompanyId);
                    var contextReq = GetContextRequest();

                    if (string.IsNullOrEmpty(data.AppKey))
                    {
                        data.AppKey = Web.Utils.GetRouteDataOrQueryParam(ControllerContext, "area");
                    }

                    if (!string.IsNullOrEmpty(data.AppKey))
                    {
                        contextReq.Module = Cache.Caching.SystemObjects.GetModuleByKey(data.AppKey); 
                    }
                
                    contextReq.User = user;
                    
                    secCompany company = Cache.Caching.SystemObjects.GetCompany(data.CompanyId, contextReq);
                    contextReq.ApiWrapper = data;
                    contextReq.Company = company;
                                
                    contextReq.OverrideApp = data.OverrideAppNameKey;

                    // Each key becomes a new TModel that has only its Id set, added to Items. For
                    // example, keys [5, 7] add two models with the Ids "5" and "7".
                    if (data.ItemKeys != null && data.ItemKeys.Count > 0)
                    {
                        foreach (var k in data.ItemKeys)
                        {
   
                            var model = Activator.CreateInstance<TModel>();
    
                            ((IMyModel)model).Id = k.ToString();

                            data.Items.Add(model);
                        }
                    }

                    // Item is used only when neither Items nor ItemKeys supplied anything, so a
                    // single Item never duplicates a list.
                    if (data.Item != null && data.Items.Count == 0)
                    {
                        data.Items.Add(data.Item);
                    }

                    return ApiDeleteGen(data.Items, contextReq);
                }
                catch(Exception ex)
                {
                    // Failures reach the caller with a null message and the exception text.
                    return ResolveApiResponse("error", null, ex.ToString(), null);
                }
            }
            else
            {
                return ResolveApiResponse("error", "not-authorized", message, null);
            }
        }

        /// <summary>
        /// Updates the given items for a token user with a CompanyId. Like Delete, it skips the
        /// hook and the Permissions check, and it answers refusals in the v=2 or plain form, as
        /// GetCount does.
        /// </summary>
        [HttpPost]
        [Route("[action]")]
        public ActionResult Update(ApiWrapper<TModel> data)
        {
            secUsersBR usBR = new secUsersBR(true);
            string message = null;
            SOLLAVO.Core.Security.BusinessObjects.secUser user = GetUserAuthorized(data, message);
            
            if (user != null && !string.IsNullOrEmpty(data.CompanyId))
            {
                try
                {
                    
                    IsRESTRequest = true;

                    Guid guidCompany = Guid.Parse(data.CompanyId);
                    
                    var contextReq = GetContextRequest();

                    if (string.IsNullOrEmpty(data.AppKey))
                    {
                        data.AppKey = Web.Utils.GetRouteDataOrQueryParam(ControllerContext, "area");
                    }

                    if (!string.IsNullOrEmpty(data.AppKey))
                    {
                        contextReq.Module = Cache.Caching.SystemObjects.GetModuleByKey(data.AppKey); 
                    }

                    HttpContext.Items["IsApiRequest"] = true;
                    contextReq.IsApiRequest = true;
                    contextReq.UseMode = data.Usemode;
                    contextReq.ApiWrapper = data;
                    contextReq.OverrideApp = data.OverrideAppNameKey;
                    contextReq.User = user;
                    
                    secCompany company = Cache.Caching.SystemObjects.GetCompany(data.CompanyId, contextReq);
                    
                    if (!string.IsNullOrEmpty(data.Fields))
                    {
                        // Unlike Get, the split list replaces SpecificProperties whole, without
                        // dropping "Id" or duplicates.
                        contextReq.CustomQuery.SpecificProperties = data.Fields.Split(',').ToList();
                    }

                    contextReq.Company = company;

                    if (data.Item != null && data.Items.Count == 0)
                    {
                        data.Items.Add(data.Item);
                    }

                    return ApiUpdateGen(data.Items, contextReq);
                }
                catch(Exception ex)
                {
                    // An exception is returned as a JSON string of its full text.
                    return Json(ex.ToString());
                }
            }
            else
            {
                if (Request.Query["v"].ToString() == "2")
                {
                    return ResolveApiResponse("error", "not-authorized", message, null);
                }
                else
                {
                    return Json("Not authorized");
                }
            }
        }          


        /// <summary>
        /// The base returns null for property lists. Derived controllers supply the definitions.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual List<PropertyDefinition> GetProperties(UIModel uiModel, params string[] specificProperties)
        {
            
            return null;
        }
        
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual List<PropertyDefinition> GetProperties(UIModel uiModel, bool decripted, Guid? id, params string[] specificProperties)
        {
            
            return null;
        }


        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual UIModel<TModel> GetByForShow(string filter, int? pageSize, int? page, string orderBy, string orderDir, ContextRequest contextRequest, params object[] extraParams)
        {
            return null;
        }

        /// <summary>
        /// The short overloads pass null for extraParams and the context, so every call ends in the
        /// seven-argument version, which creates a context when it gets none.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected ContentResult GetByJsonBase(string filter, int? pageSize, int? page, string orderBy, string orderDir)
        {
            return GetByJsonBase(filter, pageSize, page, orderBy, orderDir, null);
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        protected  ContentResult GetByJsonBase(string filter, int? pageSize, int? page, string orderBy, string orderDir, object[] extraParams)
        {
            return GetByJsonBase(filter, pageSize, page, orderBy, orderDir, null, extraParams);
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        protected  ContentResult GetByJsonBase(string filter, int? pageSize, int? page, string orderBy, string orderDir, ContextRequest contextRequest, object[] extraParams)
        {
            if (contextRequest == null)
            {
                contextRequest = GetContextRequest(); 
            }
            
            // The filter is URL-decoded first, so "Name%20eq%20x" arrives as "Name eq x", and a
            // plus sign also becomes a space.
            var uiModel = GetByForShow(HttpUtility.UrlDecode(filter), pageSize, page, 
                                        orderBy, orderDir, contextRequest, extraParams);

            // For list results, every property with a MaxLengthInList is shortened on each item,
            // and "..." is added. With a limit of 5, "Barcelona" becomes "Barce...". A navigation
            // property is read through the item's "Fk" + name + "Text" property, which each item
            // must have, since GetProperty otherwise returns null.
            if (uiModel.ContextType == UIModelContextTypes.Items)
            {
                if (uiModel.Properties.Count(p => p.MaxLengthInList != null) > 0)
                {    
                    
                    string pname = "";
                    foreach (var item in uiModel.Items)
                    {
                        
                        foreach (var prop in uiModel.Properties.Where(p => p.MaxLengthInList != null))
                        {
                            if (prop.IsNavigationProperty) 
                            {
                                pname = "Fk" + prop.PropertyName + "Text";
                            }
                            else 
                            {
                                pname = prop.PropertyName;
                            }

                            var value = item.GetType().GetProperty(pname).GetValue(item);
                            if (value != null)
                            {
                                if (value.ToString().Length > prop.MaxLengthInList)
                                {
                                    item.GetType().GetProperty(pname).SetValue(item, value.ToString().Substring(0, (int)prop.MaxLengthInList) + "...");
                                }
                            }
                        }
                    }
                }
            }

            // For REST calls that named fields, every visible non-system property outside that
            // list is hidden. With Fields "Name", a visible Code property is hidden, while system
            // and already-hidden properties stay as they are.
            if (IsRESTRequest && contextRequest.CustomQuery.SpecificProperties.Count > 0)
            {
                foreach (var prop in uiModel.Properties)
                {
                    if (prop.SystemProperty == null && !prop.IsHidden) 
                    {
                        if (!contextRequest.CustomQuery.SpecificProperties.Contains(prop.PropertyName))
                        {
                            prop.IsHidden = true;
                        }
                    }
                }
            }

            // The serialized model is placed inside the envelope by joining strings, giving
            // {"status":"success", "data" :...}.
            var serializedItems =  Utils.SmartJsonSerialize(uiModel, contextRequest, false);
            var response = "{\"status\":\"success\", \"data\" :" + serializedItems + "}";

            // An ApiWrapperResponse left in Items by a hook replaces this envelope. If
            // "api-response-isserialized" holds any non-null value, its data is taken to be JSON
            // already and is placed in the same envelope. Otherwise the whole object is serialized
            // with Newtonsoft.
            var oresponse  = HttpContext.Items["api-response"];
            var isSerializedResponse = HttpContext.Items["api-response-isserialized"];

            if (oresponse != null)
            {

                var apiResponse = (ApiWrapperResponse)oresponse;
                if (isSerializedResponse != null)
                {
                    response = "{\"status\":\"success\", \"data\" :" + apiResponse.data + "}";
                }
                else
                {
                    response  = Newtonsoft.Json.JsonConvert.SerializeObject(apiResponse);
                }

                // Both Items entries are cleared, so the next list call in the same request builds
                // its own response.
                HttpContext.Items["api-response-isserialized"] = null;

                HttpContext.Items["api-response"] = null;
            }


            // The JSON is already a string, so it is sent as raw content with the application/json
            // type, not through Json(), which would serialize it again.
            return Content(response, "application/json");
        }
        
        /// <summary>
        /// The base returns null. Derived controllers supply the typed list query.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual List<TModel> GetBy(string filter, int? pageSize, int? page, string orderBy, string orderDir, ContextRequest contextRequest, params object[] extraParams)
        {
            return null;
        }
        
        /// <summary>
        /// Empty virtual handlers whose event args carry a UIModel&lt;TModel&gt; or a
        /// ContextActionModel&lt;TModel&gt;. Nothing in the base class calls them.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual void OnVirtualLayoutSettings(object sender, MyEventArgs<UIModel<TModel>> e)
        {
        }
        
        /// <summary>
        /// Returns null in the base, so GetModel hands a null model to ResolveApiResponse unless a
        /// derived controller overrides it.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual UIModel<TModel> GetContextModel(UIModelContextTypes formMode, TModel model)
        {
            return null;
        }
        
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual void OnVirtualFilterShowing(object sender, MyEventArgs<UIModel<TModel>> e)
        {
        }
        
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual void OnVirtualExportActionsCreated(object sender, MyEventArgs<UIModel<TModel>> e)
        {
        }
        
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual void OnVirtualDownloading(object sender, MyEventArgs<ContextActionModel<TModel>> e)
        {
        }
        
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual void OnVirtualShowing(object sender, MyEventArgs<UIModel<TModel>> e)
        {
        }
        
        [ApiExplorerSettings(IgnoreApi = true)]
        protected virtual void OnVirtualUISettings(object sender, MyEventArgs<UIModel<TModel>> e)
        {
        }
        
        
    }
}
