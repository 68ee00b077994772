namespace SOLLAVO.Core.My
{
    /// <summary>
    /// Context of the last page request (MVC partial requests reuse it); the API never sets it.
    /// </summary>
    public static class Context
    {
        public static CurrentContextInfo CurrentContext { get; set; }
    }
}
