using System;
using System.ComponentModel.DataAnnotations;

namespace SOLLAVO.Core.Security.BusinessObjects
{
    /// <summary>
    /// External sign-in provider, such as google or facebook.
    /// </summary>
    public class secLoginProvider
    {
        [Key]
        public Guid GuidLoginProvider { get; set; }
        public string Name { get; set; }
    }
}
