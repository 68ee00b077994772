/*
 * Holds user, company and application paths for a context.
 */
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.My
{
    public class CurrentContextInfo
    {
        public secUser User { get; set; }
        public secCompany Company { get; set; }
        public string ApplicationPath { get; set; }
        public string ApplicationHome { get; set; }

        public CurrentContextInfo()
        {
        }

        /// <summary>
        /// Copies only user and company; both paths stay null.
        /// </summary>
        public CurrentContextInfo(ContextRequest contextRequest)
        {
            User = contextRequest.User;
            Company = contextRequest.Company;
        }

        public CurrentContextInfo CopySafe()
        {
            // Shallow copy: user and company objects stay shared with the original.
            return (CurrentContextInfo)MemberwiseClone();
        }
    }
}
