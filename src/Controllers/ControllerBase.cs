using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using SOLLAVO.Core.Api.Models;
using SOLLAVO.Core.Common.Entities;
using SOLLAVO.Core.Common.Entities.Metadata;
using SOLLAVO.Core.Entities;
using SOLLAVO.Core.Entities.Metadata;
using SOLLAVO.Core.My;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Api.Controllers
{
    /// <summary>
    /// Clase abstracta base para los controladores del api
    /// </summary>
    public abstract class ControllerBase : Microsoft.AspNetCore.Mvc.ControllerBase
    {

        /// <summary>
        /// Obtiene o establece modo de uso de la url en su defecto <see cref="SOLLAVO.Core.My.ContextRequest.UseMode"/>
        /// </summary>
        protected string UseMode = null;

        /// <summary>
        /// Obtiene o establece app sobrescrita por la url en su defecto <see cref="SOLLAVO.Core.My.ContextRequest.OverrideApp"/>
        /// </summary>
        private string overrideModule = null;

        /// <summary>
        /// Construye el objeto resultado a partir de un objecto generico
        /// </summary>
        /// <param name="data">Objeto generico que sera convertido a json</param>
        /// <returns>Retorna objeto de respuesta <see cref="Microsoft.AspNetCore.Mvc.ActionResult"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected Microsoft.AspNetCore.Mvc.ActionResult Json(object data)
        {

            var resultJson = JsonConvert.SerializeObject(data);
            // This calls the framework's two-argument Content, not the one-argument override
            // below, so the format query value has no effect and the content type is always
            // application/json.
            return Content(resultJson, "application/json");
        }

        /// <summary>
        /// Construye respuesta a cliente con nuevo formato Estandar api wrapper response retorna siempre un objeto Json con las propiedades { status (ok/error), reason (Acción realizada ej: create, error), message (Mensaje de error server o mensaje operación exitosa) y data (objeto que retorna ej. form)}
        /// </summary>
        /// <param name="status">Status operación puede ser  ok o error</param>
        /// <param name="reason">Razón operación</param>
        /// <param name="message">Mensaje que retorna el servidor en caso de un error</param>
        /// <param name="data">Datos de respuesta para el cliente</param>
        /// <returns>Retorna objeto de respuesta <see cref="Microsoft.AspNetCore.Mvc.ActionResult"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected Microsoft.AspNetCore.Mvc.ActionResult ResolveApiResponse(string status, string reason, string message, object data)
        {
            // An ApiWrapperResponse left in HttpContext.Items under "api-response" replaces the
            // status, reason, message and data arguments entirely.
            var responseWrapped = HttpContext.Items["api-response"];            

            String output = null;
            StringValues rokValue;

            // When a non-empty "rok" query value is present, the call answers only "ok" and
            // ignores every argument and any wrapped response.
            if (Request != null && Request.Query.TryGetValue("rok", out rokValue) && !String.IsNullOrEmpty(rokValue.ToString())) // Devolverá texto "ok" plano solo si existe querystring
            {
                // "resultFormat=json" yields the JSON string "ok"; any other value goes through
                // Content, where "format=json" can still serialize it.
                var resultFormatValue = Request.Query["resultFormat"];

                // Inyección mediante querystring por url
                if (resultFormatValue.ToString() == "json")
                {
                    // Json("ok") sends the quoted JSON string "ok" with content type
                    // application/json, which the format value cannot change.
                    return Json("ok");
                }

                // With format=json this becomes the quoted string "ok" but goes out through
                // GetJsonFormat, without the application/json content type.
                return Content("ok");

            }
            
            
            // This check runs after the "rok" check, so a plain "ok" answer leaves the stored
            // wrapped response in Items.
            if (responseWrapped != null)
            {
                // This is a direct cast: an item of any other type throws InvalidCastException,
                // and the item is then not cleared.
                var responseWrappedCast = (ApiWrapperResponse)responseWrapped;
                // The item is cleared once read, so a second call in the same request falls back
                // to the passed arguments.
                HttpContext.Items["api-response"] = null;
                // The wrapped response is serialized with default settings, so ignorenulls never
                // applies to it.
                return Json( responseWrappedCast );
            }

            
            // Only the exact lowercase value "true" drops null members; "True" or "1" keep them as
            // null in the output.
            if (Request != null && Request.Query.TryGetValue("ignorenulls",out rokValue) && rokValue.ToString() == "true")
            {
                output = JsonConvert.SerializeObject(new { status, reason, message, data }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            else
            {
                 // Property names follow the anonymous type, for example
                 // {"status":"ok","reason":"create","message":null,"data":{...}}.
                 output = JsonConvert.SerializeObject(new { status, reason, message, data });
            }
                       

            // Like Json, this uses the two-argument Content, so the format query value is not
            // consulted here.
            return Content(output, "application/json");
        }

        /// <summary>
        /// Indica si se trata de una solicitud de tipo Rest
        /// </summary>
        protected bool IsRESTRequest { get; set; }

        /// <summary>
        /// Obtiene objeto de usuario autorizado, para ello realiza las validaciones de token de autorización y de acceso a la url
        /// </summary>
        /// <param name="data">Objeto de tipo ApiWrapper que contiene información de acceso a la url o funcionalidad</param>
        /// <param name="reason">Razón operación</param>
        /// <returns>Retorna el objeto de usuario <see cref="secUser"/> autorizado</returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected secUser GetUserAuthorized(ApiWrapper data, string reason)
        {
            // Unlike the Request property, this has no null check, so it needs a controller
            // context with an active HttpContext.
            var requestHttp = ControllerContext.HttpContext.Request;


            // A new filter is built on every call, so nothing from one authorization is kept for
            // the next.
            var authorized = new MyAPIAuthorizeFilter();


            // The token and URL-access checks run inside the filter, and its result is returned
            // unchanged.
            return authorized.GetUserAuthorized(data, requestHttp, reason);

        }

        /// <summary>
        /// The current request, read when used, since MVC sets the context only after the
        /// controller is constructed; null outside a request.
        /// </summary>
        private Microsoft.AspNetCore.Http.HttpRequest Request { get { return HttpContext?.Request; } }

        /// <summary>
        /// Obtiene o establece objeto <see cref="SOLLAVO.Core.My.ContextRequest"/>
        /// </summary>
        public SOLLAVO.Core.My.ContextRequest ContextRequest { get; set; }



        /// <summary>
        /// Obtiene diccionario de valores indicados por la ruta
        /// </summary>
        /// <returns>Diccionario de tipo <see cref="RouteValueDictionary"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected RouteValueDictionary GetRouteData()
        {
            // This always returns a new empty dictionary; no route values are copied into it.
            return new RouteValueDictionary();
        }


        /// <summary>
        /// Obtiene definición de propiedad custom
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad</param>
        /// <param name="urlRequest">Url para navegación de la propiedad</param>
        /// <returns>Retorna objeto de tipo <see cref="Models.PropertyDefinition"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected Models.PropertyDefinition GetPropertyDefinition(string propertyName, string urlRequest)
        {
            Models.PropertyDefinition result = new Models.PropertyDefinition();

            // urlRequest must not be null, since Contains is called on it next.
            var separator = "?";
            // If the URL already has a query string, the tab parameter is appended with "&":
            // "/x?a=1" becomes "/x?a=1&idTab=Orders", while "/x" becomes "/x?idTab=Orders".
            if (urlRequest.Contains("?"))
            {
                separator = "&"; // devuelve con parametros extra si se detecta un ?
            }

            // propertyName is appended as given, without URL encoding.
            result.Link = urlRequest + separator + "idTab=" + propertyName; // parametros extra
            // Definitions built from a URL are always many-valued navigation and visible, so
            // GetUIModel would never add a Text companion for them.
            result.IsNavigationPropertyMany = true;
            result.PropertyName = propertyName;
            result.IsHidden = false;

            return result;
        }

        /// <summary>
        /// Obtiene definición de propiedad
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad</param>
        /// <param name="model">Objeto fuente</param>
        /// <returns>Retorna objeto de tipo <see cref="Models.PropertyDefinition"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected Models.PropertyDefinition GetPropertyDefinition(string propertyName, object model)
        {
            // GetProperty returns null for an unknown name, and the overload below then reads
            // property.PropertyType and throws.
            return GetPropertyDefinition(model.GetType().GetProperty(propertyName), model);
        }

        /// <summary>
        /// Obtiene definición de propiedad
        /// </summary>
        /// <param name="property"><see cref="PropertyInfo"/> Info de la propiedad</param>
        /// <param name="model">Objeto fuente</param>
        /// <returns>Retorna objeto de tipo <see cref="Models.PropertyDefinition"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        private Models.PropertyDefinition GetPropertyDefinition(PropertyInfo property, object model)
        {
            Models.PropertyDefinition result = new Models.PropertyDefinition();

            bool nullable = false;
            Type type = property.PropertyType;

            // Nullable<T> is unwrapped, so int? reports TypeName "Int32" with Nullable true.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                nullable = true;
                // Nullable<T> has exactly one type argument, so index 0 is the wrapped type.
                type = type.GetGenericArguments()[0];
            }

            // Type.Name has no namespace and, for generic types, carries the arity, for example
            // "List`1" for List<int>.
            string typeName = type.Name;

            // A string is a reference type, so it is always marked nullable; the test matches any
            // type name containing "String".
            if (typeName.Contains("String"))
            {
                nullable = true;
            }

            result.IsHidden = false;
            result.TypeName = type.Name;
            result.PropertyName = property.Name;
            result.Nullable = nullable;

            var filterableAttrib = MetadataAttributes.GetMyAttribute<RelationFilterableAttribute>(property);
            // A property counts as navigation only when it carries the filterable attribute and
            // that attribute names a provider class.
            if (filterableAttrib != null && filterableAttrib.DataClassProvider != null)
            {
                // Only IsNavigationProperty is set here; IsNavigationPropertyMany keeps whatever
                // value a new PropertyDefinition starts with, and GetUIModel reads it to decide on
                // the Text companion.
                result.IsNavigationProperty = true;
            }

            return result;
        }

        /// <summary>
        /// Obtiene el texto en el lenguaje del idioma del usuario y sistema <see cref="SOLLAVO.Core.BR.BRLocalization"/> 
        /// </summary>
        /// <param name="moduleKey">Llave de módulo</param>
        /// <param name="entityKey">Llave de entidda</param>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected void GetUISingleText(string moduleKey, string entityKey)
        {
        }


        /// <summary>
        /// Obtiene definición de propiedad copiada con el modo de uso indicado
        /// </summary>
        /// <param name="property">Definicio de la propiedad que se copiará</param>
        /// <param name="usemode">Nombre del modo de uso</param>
        /// <param name="query">Parámetros de consulta</param>
        /// <returns>Retorna objeto de tipo <see cref="Models.PropertyDefinition"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]      
        protected Models.PropertyDefinition GetCopyProperty(Models.PropertyDefinition property, string usemode, string query)
        {
            // This instance is only the target handed to GetConverted; the returned object
            // replaces it.
            Models.PropertyDefinition response = new Models.PropertyDefinition();

            // The copy comes from GetConverted, so the later CustomProperties edits do not touch
            // the source definition, provided that call copies the list.
            response = (Models.PropertyDefinition)SOLLAVO.Core.BR.Utils.GetConverted(response, property);

            if (!String.IsNullOrEmpty(usemode) )
            {
                // The use mode is added to the name as a suffix: "Name" with mode "short" becomes
                // "Name_short".
                response.PropertyName = response.PropertyName + "_" + usemode;
                // UseMode is changed only for a non-empty mode; otherwise the copy keeps the value
                // GetConverted gave it.
                response.UseMode = usemode;
            }

            // Only the first "query" entry is removed, so at most one is replaced here.
            var customPropertyQuery = response.CustomProperties.FirstOrDefault(p => p.Name == "query");
            if (customPropertyQuery != null)
            {
                response.CustomProperties.Remove(customPropertyQuery); // elimina por si acaso las propiedades de nombre query que se repiten
            }

            // Because any query entry was removed above, a null or empty query leaves the copy
            // without a query entry even if the source had one.
            if ( !String.IsNullOrEmpty(query))
            {
                
                response.CustomProperties.Add(new Models.CustomProperty() { Name = "query", Value = query }); // adiciona las propiedades de consulta
            }


            return response;
        }






        #region UIModel funciones para retornar la configuración base de un objeto UIModel

        /// <summary>
        /// Obtiene modelo de ui a partir de un modelo de aplicación
        /// </summary>
        /// <param name="model">Modelo de aplicación</param>
        /// <returns>Modelo de UI de tipo <see cref="Models.UIModel"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected Models.UIModel GetUIModel(object model)
        {            
            // A null property list selects every property not declared on ModelBase.
            return GetUIModel(model, null );
        }

        /// <summary>
        /// Obtiene modelo de ui a partir de un modelo de aplicación
        /// </summary>
        /// <param name="model">Modelo de aplicación</param>
        /// <param name="version">SIN USO ACTUALMENTE </param>
        /// <returns>Modelo de UI de tipo <see cref="Models.UIModel"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected Models.UIModel GetUIModel(object model, int version)
        {
            // The version value is never read; any version only switches on NewUILayoutTool.
            Models.UIModel result = GetUIModel(model, null);

            result.NewUILayoutTool = true; // actualiza a la nueva versión de configurador de campos
            
            return result;
        }

        /// <summary>
        /// Obtiene modelo de ui a partir de un modelo de aplicación seleccionando cierte propiedades
        /// </summary>
        /// <param name="model">Modelo de aplicación</param>
        /// <param name="properties">Propiedades que serán retornadas dentro del Ui model</param>
        /// <returns>Modelo de UI de tipo <see cref="Models.UIModel"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected Models.UIModel GetUIModel(object model, string[] properties )
        {
            var result = new Models.UIModel();
            // Order starts at 1 and goes up once per source property; any added "Text" companion
            // keeps no order of its own.
            int propOrder = 1;
            result.IsNew = true;
            result.ContextType = Api.UIModelContextTypes.EditForm;

            // These use Web.Utils, not the local GetRouteDataOrQueryParam, which always returns
            // null.
            var areaName = SOLLAVO.Core.Web.Utils.GetRouteDataOrQueryParam(this.ControllerContext, "area");
            var controllerName = SOLLAVO.Core.Web.Utils.GetRouteDataOrQueryParam(this.ControllerContext, "controller");
            var actionName = SOLLAVO.Core.Web.Utils.GetRouteDataOrQueryParam(this.ControllerContext, "action");

            // Update and create are both switched on because the model starts out as a new edit
            // form.
            result.SetAction("u", true);
            result.SetAction("c", true);

            result.AreaAction = areaName;
            // The controller name fills both ControllerAction and ControllerName.
            result.ControllerAction = controllerName;
            result.ControllerName = controllerName;
            result.ActionName = actionName;
            

            if (model != null)
            {

                // A ModelBase instance is created only to list its public properties for the
                // exclusion below.
                var baseProperties = new Models.ModelBase().GetType().GetProperties().ToList();

                var modelProperties = new List<PropertyInfo>();

                // With an explicit list, only the named properties are used, kept in reflection
                // order rather than list order; names not found are skipped silently.
                if (properties != null && properties.Length > 0)
                {
                    // Names are compared case-sensitively, and a name listed twice still adds the
                    // property only once.
                    modelProperties = model.GetType().GetProperties().Where(p => properties.ToList().Exists(x => x == p.Name)).ToList();
                }
                else
                {
                    // Without a list, every property declared on ModelBase is left out, matched by
                    // name only.
                    modelProperties = model.GetType().GetProperties().Where(p => !baseProperties.Exists(x => x.Name == p.Name)).ToList();
                }



                foreach (PropertyInfo prop in modelProperties)
                {
                    Models.PropertyDefinition propertyDefinition = GetPropertyDefinition(prop, model);

                    propertyDefinition.Order = propOrder;
                    result.Properties.Add(propertyDefinition);

                    // A single-valued navigation gets a string companion "<Name>Text" placed right
                    // after it, for example CustomerId followed by CustomerIdText.
                    if (propertyDefinition.IsNavigationProperty && !propertyDefinition.IsNavigationPropertyMany)
                    {
                        // Only the name and type are set; Nullable, IsHidden and the navigation
                        // flags keep the defaults of a new definition.
                        var textProperty = new Models.PropertyDefinition();
                        textProperty.PropertyName = propertyDefinition.PropertyName + "Text" ;
                        textProperty.TypeName = "String";

                        result.Properties.Add(textProperty);
                    }


                    propOrder++;
                }

            }

            // A null model still returns the edit-form settings, actions and route names, with no
            // properties added.
            return result;
        }

        #endregion


        /// <summary>
        /// Indica que página es de tipo de formulario de Editar o Formulario de detalles
        /// </summary>
        /// <param name="uiModel">Modelo de UI de tipo <see cref="Models.UIModel"/></param>
        /// <returns>Retorna si modelo de ui es de tipo formulario de Editar o Formulario de detalles </returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected bool IsEditOrDetailsForm(Models.UIModel uiModel)
        {
            // Every other context type, including ListForm, Items and ExportDownload, returns
            // false.
            return uiModel.ContextType == UIModelContextTypes.DisplayForm || uiModel.ContextType == UIModelContextTypes.EditForm;
        }

        /// <summary>
        /// Indica que página es de tipo exportación 
        /// </summary>
        /// <param name="uiModel">Modelo de UI de tipo <see cref="Models.UIModel"/></param>
        /// <param name="actionExportKey">llave de la acción de exportación</param>
        /// <returns>Retorna si página es de tipo exportación</returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected bool IsExportDownload(Models.UIModel uiModel, string actionExportKey)
        {
            bool result = false;
            // Export is confirmed only for ExportDownload forms; with a key given, the "actionKey"
            // query value must match it exactly.
            if (uiModel.ContextType == UIModelContextTypes.ExportDownload)
            {
                if (!String.IsNullOrEmpty(actionExportKey))
                {
                    // With a key required and no current request, the result stays false.
                    if (Request != null)
                    {
                        // The comparison is ordinal and case-sensitive; a missing actionKey gives
                        // an empty string, which never equals a non-empty key.
                        var queryActionKey = Request.Query["actionKey"].ToString();
                        if (queryActionKey == actionExportKey)
                        {
                            result = true;
                        }
                    }

                }
                else
                {
                    // Without a key, every ExportDownload form counts as an export.
                    result = true;
                }
            }

            return result;
        }


        /// <summary>
        /// Obtiene valor de la ruta solicitada o el valor indicado en los querystrings 
        /// </summary>
        /// <param name="param">Nombre de la ruta o querystring</param>
        /// <returns>Retorna valor encontrado por la ruta o querystring indicado</returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected string GetRouteDataOrQueryParam(string param)
        {
            // This always returns null and never reads route data or the query string.
            return null;
        }


        /// <summary>
        /// Establece las propiedades a retornar en un consulta mediante la propiedad fields de querystring 
        /// </summary>
        /// <param name="uiModel">Modelo de UI de tipo <see cref="Models.UIModel"/></param>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected void SetDefaultProperties(Models.UIModel uiModel)
        {
            // Only list and item contexts use "fields"; a field name is matched case-sensitively
            // and can only un-hide a property, never hide one.
            if (uiModel.ContextType == UIModelContextTypes.ListForm || uiModel.ContextType == UIModelContextTypes.Items)
            {
                if (Request != null)
                {
                    if (!String.IsNullOrEmpty(Request.Query["fields"].ToString()))
                    {
                        // Names are split on commas with no trimming, so "fields=Id, Name" yields
                        // " Name", which matches no property.
                        var propeties = Request.Query["fields"].ToString().Split(',');

                        for (int i = 0; i < propeties.Length; i++)
                        {
                            var prop = propeties[i];
                            // Only the first property with the name is un-hidden; a duplicate name
                            // in the model stays as it was.
                            var propDef = uiModel.Properties.FirstOrDefault(p => p.PropertyName == prop);

                            if (propDef != null)
                            {
                                propDef.IsHidden = false;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Establecer valores de contexto desde el controlador
        /// </summary>
        /// <param name="httpContext">Contexto de la petición http</param>
        /// <param name="context">Contexto de peticion de tipo <see cref="ContextRequest"/></param>
        [ApiExplorerSettings(IgnoreApi = true)]
        private void GetContextRequestValues(HttpContext httpContext, My.ContextRequest context)
        {
            My.CurrentContextInfo currentCtx = null;

            // For non-REST requests, the previous context is copied first so that its User and
            // Company can be reused below.
            if (!this.IsRESTRequest)
            {
                // The previous context is read only for non-REST requests; REST requests always
                // take User and Company from HttpContext.Items.
                currentCtx = My.Context.CurrentContext;
                if (currentCtx != null)
                {
                    context.CurrentContext = currentCtx.CopySafe();
                }
            }
            

            if (!this.IsRESTRequest && currentCtx != null && currentCtx.User != null) // solicitudes parciales (Mvc)
            {
                if (currentCtx != null)
                {
                    context.User = currentCtx.User; // se recupera del contexto anterior
                }
            }
            else if (HttpContext != null) // solicitudes rest
            {
                // REST requests read the user and company that earlier pipeline steps stored in
                // HttpContext.Items; if missing or of another type, they become null.
                context.User = HttpContext.Items["user"] as secUser;
            }

            // A user with no time zone gets the default one, applied after the user is known and
            // before the company is read.
            if (context.User != null && context.User.TimeZoneId == null)
            {
                SOLLAVO.Core.Globalization.Utils.SetUserDefaultTimeZone(context);
            }


            if (!this.IsRESTRequest && currentCtx != null && currentCtx.Company != null) // solicitudes parciales (Mvc)
            {
                context.Company = currentCtx.Company; // se recupera del contexto anterior
            }
            else if (HttpContext != null) // solicitudes rest
            {
                // A missing or differently typed item leaves Company null here, which
                // GetContextRequest then fills from the request domain when it can.
                context.Company = HttpContext.Items["company"] as secCompany;
            }


            // When no previous context exists, one is created here so that ApplicationPath and
            // ApplicationHome can always be set.
            if (context.CurrentContext == null) context.CurrentContext = new My.CurrentContextInfo(context);

            // BaseDirectory is the application's base folder on disk, not the request path.
            context.CurrentContext.ApplicationPath = System.AppDomain.CurrentDomain.BaseDirectory;
            // This runs after User, Company and HttpContext have been set on the context.
            context.CurrentContext.ApplicationHome = Web.Urls.GetSiteRoot(context);

            if (!this.IsRESTRequest && httpContext != null)
            {
                var areaName = SOLLAVO.Core.Web.Utils.GetRouteDataOrQueryParam(this.ControllerContext, "area");

                // REST requests never touch Module, so on a reused ContextRequest any earlier
                // value stays.
                context.Module = Cache.Caching.SystemObjects.GetModuleByKey(areaName);
            }

            // The language comes from the current thread's UI culture, for example "es-CO".
            context.Language = Thread.CurrentThread.CurrentUICulture.ToString();

            // This reads context.HttpContext, which GetContextRequest has set to the controller's
            // context when no other was passed in.
            if (context.HttpContext.Request != null)
            {

                if (!String.IsNullOrEmpty(context.HttpContext.Request.Query["fields"].ToString()))
                {
                    // A new CustomQuery is created only when fields is present; otherwise a reused
                    // context keeps whatever CustomQuery it already had.
                    context.CustomQuery = new CustomQuery();
                    string[] properties = context.HttpContext.Request.Query["fields"].ToString().Split(',');

                    foreach (string prop in properties)
                    {
                        // "Id" is skipped because it is always included; "fields=Id,Name" adds
                        // only "Name".
                        if (prop != "Id") // esta propiedad se adiciona por defecto
                        {
                            context.CustomQuery.SpecificProperties.Add(prop);
                        }

                    }
                }



                if (!String.IsNullOrEmpty(context.HttpContext.Request.Query["intDef"].ToString()))
                {
                    // CustomParams is only appended to and never cleared here, so calling this
                    // twice on a reused ContextRequest adds a second IntDef entry.
                    context.CustomParams.Add(new CustomParam() { Name = "IntDef", Value = context.HttpContext.Request.Query["intDef"].ToString() });
                    // The id is read only when intDef is present; without an id, only the IntDef
                    // entry is added.
                    string itemId = SOLLAVO.Core.Web.Utils.GetRouteDataOrQueryParam(ControllerContext, "id");

                    if (!string.IsNullOrEmpty(itemId))
                    {
                        // Dashes in the route id are turned into slashes before the key is built,
                        // so "a-b" becomes "a/b".
                        context.CustomParams.Add(new CustomParam() { Name = "IdItemForIntegrate", Value = SOLLAVO.Core.Entities.Utils.GetPropertyKey(itemId.Replace("-", "/")) });
                    }


                }

                // Both read the controller's route, query and form unless the controller has its
                // own UseMode or overrideModule.
                var useMode = GetUseMode();

                // Ahora preguntar por override app 
                var overrideApp = GetOverrideApp(ControllerContext);

                // UseMode and OverrideApp are assigned only when the request exists; otherwise a
                // reused context keeps its previous values.
                context.UseMode = useMode;
                context.OverrideApp = overrideApp;
            }

        }

        /// <summary>
        /// Obtiene contexto de la petición
        /// </summary>
        /// <returns> Retorna el contexto de la petición <see cref="ContextRequest"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected My.ContextRequest GetContextRequest()
        {
            return GetContextRequest(ControllerContext.HttpContext);
        }

        /// <summary>
        /// Obtiene contexto de la petición a partir de un contexto Http
        /// </summary>
        /// <param name="httpContext">Contexto de la petición Http</param>
        /// <returns> Retorna el contexto de la petición <see cref="ContextRequest"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected My.ContextRequest GetContextRequest(HttpContext httpContext)
        {
            My.ContextRequest result = null;
            // An existing ContextRequest is reused and changed in place, so repeated calls
            // overwrite the same object.
            if (ContextRequest == null)
            {
                result = new My.ContextRequest();
            }
            else
            {
                result = ContextRequest;
            }
            

            result.HttpContext = httpContext;

            // A null argument falls back to the controller's own context, so context.HttpContext
            // is set for the query reads that follow.
            if (result.HttpContext == null) result.HttpContext = ControllerContext.HttpContext;

            // The original httpContext argument is passed here, not the fallback stored above, so
            // a null argument skips the area-based module lookup while the fields, intDef,
            // use-mode and override-app reads still run against the controller's context.
            GetContextRequestValues(httpContext, result);

            // The domain company is used only as a fallback, when there is an HttpContext.
            if (result.Company == null && httpContext != null)
            {
                // Only a non-null secCompany from the domain lookup fills the missing company;
                // otherwise Company stays null.
                var companyModule = SOLLAVO.Core.Web.Utils.GetDomainCompany(httpContext);
                if (companyModule != null && companyModule.secCompany != null)
                {
                    result.Company = companyModule.secCompany;
                }
            }

            // A newly created result is not stored in the ContextRequest property, so each call
            // made while that property is null builds a fresh object and loses nothing from
            // earlier calls.
            return result;
        }






        /// <summary>
        /// Obtiene el modo de uso de la página
        /// </summary>
        /// <returns>Retorna el nombre del modo de uso<see cref="ContextRequest.UseMode"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected string GetUseMode()
        {
            return GetUseMode(ControllerContext);
        }

        /// <summary>
        /// Obtiene el modo de uso de la página a partir de un controlador
        /// </summary>
        /// <param name="context">Contexto del controlador</param>
        /// <returns>Retorna el nombre del modo de uso <see cref="ContextRequest.UseMode"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected string GetUseMode(ControllerContext context)
        {
            string result = null;

            // A UseMode set on the controller wins over any route, query or form value.
            if (UseMode == null)
            {
                if (context != null && context.RouteData != null)
                {
                    // Route values come before data tokens, and both come before query and form; a
                    // route value ends the search even when it is empty.
                    if (context.RouteData.Values["usemode"] != null || context.RouteData.DataTokens["usemode"] != null)
                    {
                        if (context.RouteData.Values["usemode"] != null)
                        {
                            // Route values are objects, so a non-string value is turned into text
                            // with ToString.
                            result = context.RouteData.Values["usemode"].ToString();
                        }
                        else
                        {
                            result = context.RouteData.DataTokens["usemode"].ToString();
                        }

                        return result;
                    }

                    // With a repeated key, StringValues.ToString joins the values with commas, so
                    // "usemode=a&usemode=b" gives "a,b".
                    if (!string.IsNullOrEmpty(context.HttpContext.Request.Query["usemode"].ToString()))
                    {
                        result = context.HttpContext.Request.Query["usemode"].ToString();
                    }
                    else if (context.HttpContext.Request.HasFormContentType && !string.IsNullOrEmpty(context.HttpContext.Request.Form["usemode"]))
                    {
                        // Form is read only for form content types, since reading Request.Form on
                        // another content type throws.
                        result = context.HttpContext.Request.Form["usemode"];
                    }
                }
            }
            else
            {
                // A UseMode set on the controller is returned as it is, even when it is an empty
                // string.
                result = UseMode;
            }

            return result;
        }


        /// <summary>
        /// Obtiene el nombre de la app sobrescrita por la url <see cref="ContextRequest.OverrideApp"/>
        /// </summary>
        /// <param name="context">Contexto del controlador</param>
        /// <returns>Retorna el nombre de la aplicación sobrescrita por la url</returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected string GetOverrideApp(ControllerContext context = null)
        {
            string result = null;

            if (overrideModule == null)
            {
                // Unlike GetUseMode, RouteData is not null-checked here.
                if (context != null && context.HttpContext.Request != null)
                {
                    // As in GetUseMode, the route value wins over the data token, and a found
                    // value ends the search at once.
                    if (context.RouteData.Values["overrideModule"] != null || context.RouteData.DataTokens["overrideModule"] != null)
                    {

                        if (context.RouteData.Values["overrideModule"] != null)
                        {
                            result = context.RouteData.Values["overrideModule"].ToString();
                        }
                        else
                        {
                            result = context.RouteData.DataTokens["overrideModule"].ToString();
                        }

                        return result;
                    }

                    if (!string.IsNullOrEmpty(context.HttpContext.Request.Query["overrideModule"].ToString()))
                    {
                        result = context.HttpContext.Request.Query["overrideModule"].ToString();
                    }
                    else if (context.HttpContext.Request.HasFormContentType && !string.IsNullOrEmpty(context.HttpContext.Request.Form["overrideModule"]))
                    {
                        result = context.HttpContext.Request.Form["overrideModule"];
                    }
                }
            }
            else
            {
                result = overrideModule;
            }

            return result;
        }

        /// <summary>
        /// Obtiene resultado de peticiones desde js para vistas
        /// </summary>
        /// <param name="methodName">Nombre de la función</param>
        /// <param name="filter">Texto indice de filtro</param>
        /// <param name="queryParams">Parámetros de consulta</param>
        /// <param name="parameters">Parámetros</param>
        /// <returns></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        public ActionResult GetJsonContent(string methodName, string filter, string queryParams, string[] parameters)
        {
            // This always returns empty content, whatever the arguments.
            return Content("");
        }







        /// <summary>
        /// Retorna el string plano o el json con formato de respuesta de cliente mediante la querystring format
        /// </summary>
        /// <param name="content">Contenido respuesta</param>
        /// <returns>Retorna objeto respuesta <see cref="Microsoft.AspNetCore.Mvc.ContentResult"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected Microsoft.AspNetCore.Mvc.ContentResult Content(string content)
        {

            if (Request != null)
            {
                if (!String.IsNullOrEmpty(Request.Query["format"].ToString()))
                {
                    // "format" is compared without case, so "JSON" works too; the plain text is
                    // then sent as a quoted JSON string, for example ok becomes "ok".
                    if (Request.Query["format"].ToString().ToLower() == "json")
                    {
                        return GetJsonFormat(content);
                    }
                }
            }

            // Without format=json, the text goes out as plain content with the framework's default
            // content type.
            return base.Content(content);
        }

        /// <summary>
        /// Retorna json de un objeto
        /// </summary>
        /// <param name="result">Objeto que se convertirá a Json</param>
        /// <returns>Retorna objeto respuesta <see cref="Microsoft.AspNetCore.Mvc.ContentResult"/></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        protected Microsoft.AspNetCore.Mvc.ContentResult GetJsonFormat(object result)
        {

            string resultJson = Newtonsoft.Json.JsonConvert.SerializeObject(result);
            // The content type is not set here, unlike in Json, so the serialized text is sent
            // with the default content type of Content.
            return base.Content(resultJson);
        }

       
    }


}
