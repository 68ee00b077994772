using System;
using System.ComponentModel.DataAnnotations;

namespace SOLLAVO.Core.Security.BusinessObjects
{
    /// <summary>
    /// User account; Password holds the hash, never the plain text.
    /// </summary>
    public class secUser
    {
        [Key]
        public Guid GuidUser { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string DisplayName { get; set; }
        public string Token { get; set; }
        public string UIDFirebase { get; set; }
        public string UrlImage { get; set; }
        public string UrlImageFromProvider { get; set; }
        public string CustomParams { get; set; }
        /// <summary>
        /// While true, login answers invalid-username-password until ActivateAccount gets the
        /// stored code.
        /// </summary>
        public bool InactiveByCode { get; set; }
        public bool EmailVerified { get; set; }
        /// <summary>
        /// Checked against the Code sent to login, password change and activation.
        /// </summary>
        public string EmailCodeVerirication { get; set; }
        public string TimeZoneId { get; set; }

        /// <summary>
        /// Column names for partial updates.
        /// </summary>
        public static class PropertyNames
        {
            /// <summary>
            /// Each value must equal its property name exactly, or a partial update misses that
            /// column.
            /// </summary>
            public const string Password = "Password";
            public const string Token = "Token";
            public const string UIDFirebase = "UIDFirebase";
            public const string InactiveByCode = "InactiveByCode";
            public const string EmailVerified = "EmailVerified";
            public const string EmailCodeVerirication = "EmailCodeVerirication";
        }
    }
}
