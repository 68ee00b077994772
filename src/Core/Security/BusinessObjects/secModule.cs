using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SOLLAVO.Core.Security.BusinessObjects
{
    /// <summary>
    /// Application module, found by ModuleKey (the AppKey of requests) or by the host in DomainApp.
    /// </summary>
    public class secModule
    {
        [Key]
        public Guid GuidModule { get; set; }
        public string ModuleKey { get; set; }
        public bool IsAllowed { get; set; }
        public string DomainApp { get; set; }
        public string HomeAppPath { get; set; }
        public Guid? GuidCompany { get; set; }

        [ForeignKey("GuidCompany")]
        public secCompany secCompany { get; set; }
    }
}
