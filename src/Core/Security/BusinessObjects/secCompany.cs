using System;
using System.ComponentModel.DataAnnotations;

namespace SOLLAVO.Core.Security.BusinessObjects
{
    public class secCompany
    {
        /// <summary>
        /// Caching.GetCompany looks companies up by this key.
        /// </summary>
        [Key]
        public Guid GuidCompany { get; set; }
        public string Name { get; set; }
    }
}
