using System.Collections.Generic;

namespace SOLLAVO.Core.Entities
{
    /// <summary>
    /// Body of a generic API call: credentials, company, query and paging.
    /// </summary>
    public class ApiWrapper
    {
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string Token { get; set; }
        public string OverrideAppNameKey { get; set; }
        public string FreeText { get; set; }
        public string Usemode { get; set; }
        public string QueryFilter { get; set; }
        public string Fields { get; set; }
        public string SortBy { get; set; }
        public string SortDirection { get; set; }
        public bool IncludeDeleted { get; set; }
        public string ItemKey { get; set; }
        public int? PageSize { get; set; }
        public int? Page { get; set; }
        public object[] ExtraParams { get; set; }
        public string MethodName { get; set; }
        public int ServerVersion { get; set; }
    }

    /// <summary>
    /// Body of a generic API call that carries items of the model.
    /// </summary>
    public class ApiWrapper<T> : ApiWrapper
    {
        public T Item { get; set; }
        public List<T> Items { get; set; } = new List<T>();
        public List<string> ItemKeys { get; set; } = new List<string>();
    }
}
