using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SOLLAVO.Core.Security.BusinessObjects
{
    /// <summary>
    /// Role that a user holds in a company for one module.
    /// </summary>
    public class secUserCompany
    {
        [Key]
        public Guid GuidUserCompany { get; set; }
        public Guid GuidUser { get; set; }
        public Guid GuidCompany { get; set; }
        /// <summary>
        /// Role and module are nullable, so a link may lack them and the navigations then stay
        /// null.
        /// </summary>
        public Guid? GuidRole { get; set; }
        public Guid? GuidModule { get; set; }
        /// <summary>
        /// A login that names no company picks the link with the latest date.
        /// </summary>
        public DateTime? LastSelectedDate { get; set; }

        [ForeignKey("GuidCompany")]
        public secCompany secCompany { get; set; }

        [ForeignKey("GuidRole")]
        public secRole secRole { get; set; }

        [ForeignKey("GuidModule")]
        public secModule secModule { get; set; }
    }
}
