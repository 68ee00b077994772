using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.My
{
    /// <summary>
    /// What a business call knows of the request it serves: user, company, module and options.
    /// </summary>
    public class ContextRequest
    {
        public secUser User { get; set; }
        public secCompany Company { get; set; }
        public secModule Module { get; set; }
        public CurrentContextInfo CurrentContext { get; set; }
        public string OverrideApp { get; set; }
        public bool IsApiRequest { get; set; }
        public Entities.ApiWrapper ApiWrapper { get; set; }
        public string FreeText { get; set; }
        public string UseMode { get; set; }
        public CustomQuery CustomQuery { get; set; } = new CustomQuery();
        public HttpContext HttpContext { get; set; }
        public string Language { get; set; }
        public List<CustomParam> CustomParams { get; set; } = new List<CustomParam>();
        public bool PreventInterceptors { get; set; }

        /// <summary>
        /// Sets the value of the named custom parameter, adding it when missing.
        /// </summary>
        public void SetParam(string name, object value)
        {
            CustomParams.RemoveAll(p => p.Name == name);
            CustomParams.Add(new CustomParam() { Name = name, Value = value });
        }

        /// <summary>
        /// Shallow copy with its own list of parameters.
        /// </summary>
        public ContextRequest CopySafe()
        {
            var copy = (ContextRequest)MemberwiseClone();
            copy.CustomParams = new List<CustomParam>(CustomParams);
            return copy;
        }
    }
}
