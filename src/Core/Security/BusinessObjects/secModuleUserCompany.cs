using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SOLLAVO.Core.Security.BusinessObjects
{
    /// <summary>
    /// A user's entry into a company of a module, with the count of notifications not yet seen.
    /// </summary>
    public class secModuleUserCompany
    {
        [Key]
        public Guid GuidModuleUserCompany { get; set; }
        public Guid GuidModule { get; set; }
        public Guid GuidUser { get; set; }
        public Guid GuidCompany { get; set; }
        public int NewNotifications { get; set; }

        [ForeignKey("GuidModule")]
        public secModule secModule { get; set; }

        [ForeignKey("GuidUser")]
        public secUser secUser { get; set; }

        [ForeignKey("GuidCompany")]
        public secCompany secCompany { get; set; }

        /// <summary>
        /// Column names for partial updates.
        /// </summary>
        public static class PropertyNames
        {
            public const string NewNotifications = "NewNotifications";
        }
    }
}
