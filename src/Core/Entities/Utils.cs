namespace SOLLAVO.Core.Entities
{
    public static class Utils
    {
        /// <summary>
        /// The key of an item as it is given in a route.
        /// </summary>
        public static string GetPropertyKey(string key)
        {
            return key;
        }
    }
}
