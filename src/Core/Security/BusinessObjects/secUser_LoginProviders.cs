using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SOLLAVO.Core.Security.BusinessObjects
{
    /// <summary>
    /// Link between a user and the account it holds at a sign-in provider.
    /// </summary>
    public class secUser_LoginProviders
    {
        [Key]
        public Guid GuidUserLoginProvider { get; set; }
        /// <summary>
        /// Foreign keys behind the secUser and secLoginProvider navigations below.
        /// </summary>
        public Guid GuidUser { get; set; }
        public Guid GuidLoginProvider { get; set; }
        public string AccessToken { get; set; }
        public string AvatarUrl { get; set; }
        public string Email { get; set; }
        public string FavoriteName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The user's id at the provider, kept apart from the local GuidUser.
        /// </summary>
        public string IdUserProvider { get; set; }
        public string UIDFirebase { get; set; }

        [ForeignKey("GuidUser")]
        public secUser secUser { get; set; }

        [ForeignKey("GuidLoginProvider")]
        public secLoginProvider secLoginProvider { get; set; }

        /// <summary>
        /// Column names for partial updates.
        /// </summary>
        public static class PropertyNames
        {
            /// <summary>
            /// Must equal the AvatarUrl property name, or a partial update skips the avatar.
            /// </summary>
            public const string AvatarUrl = "AvatarUrl";
        }
    }
}
