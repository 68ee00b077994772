/*
 * Keeps a thread-safe, process-wide map from string keys to objects, and looks up security modules
 * and companies in the store.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using SOLLAVO.Core.My;
using SOLLAVO.Core.Security.BR;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Cache
{
    /// <summary>
    /// Process-wide cache, and the system objects read from the store.
    /// </summary>
    public static class Caching
    {
        private static readonly ConcurrentDictionary<string, object> global = new ConcurrentDictionary<string, object>();

        public static object GetFromGlobal(string key)
        {
            object value;
            // A missing key leaves value null, so the lookup returns null instead of throwing.
            global.TryGetValue(key, out value);
            return value;
        }

        public static void SetToGlobal(object value, string key)
        {
            // The indexer adds or overwrites, so setting an existing key replaces its value.
            global[key] = value;
        }

        public static class SystemObjects
        {
            public static secModule GetModuleByKey(string key)
            {
                return secModulesBR.Instance.GetBy(p => p.ModuleKey == key).FirstOrDefault();
            }

            public static secCompany GetCompany(string id, ContextRequest contextRequest)
            {
                // A malformed id makes Guid.Parse throw before the store is read.
                var guidCompany = Guid.Parse(id);
                return secCompaniesBR.Instance.GetBy(p => p.GuidCompany == guidCompany).FirstOrDefault();
            }
        }
    }
}
