using System.Collections.Generic;

namespace SOLLAVO.Core.Api.Models
{
    /// <summary>
    /// The user, token and companies answered by the account actions.
    /// </summary>
    public class ApiUserResponseData
    {
        /// <summary>
        /// Repeat logins of one user return this same token.
        /// </summary>
        public string Token { get; set; }
        public string CustomToken { get; set; }
        public string TokenExpiresIn { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string DisplayName { get; set; }
        public string Username { get; set; }
        public string IdUser { get; set; }
        public string CustomParams { get; set; }
        public string FirebaseID { get; set; }
        public string PhotoUrl { get; set; }
        public string Phone { get; set; }
        public string Provider { get; set; }
        public string ProviderID { get; set; }
        /// <summary>
        /// The chosen company: the one asked for, else the one selected last.
        /// </summary>
        public string IdCompany { get; set; }
        /// <summary>
        /// Row id of the module-user-company link for the chosen company.
        /// </summary>
        public string IdAppUserCompany { get; set; }
        /// <summary>
        /// Both lists start empty, never null, even when the user has no company.
        /// </summary>
        public List<CompanyRole> CompanyRoles { get; set; } = new List<CompanyRole>();
        public List<Company> Companies { get; set; } = new List<Company>();
    }
}
