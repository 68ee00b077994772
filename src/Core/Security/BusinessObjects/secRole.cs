using System;
using System.ComponentModel.DataAnnotations;

namespace SOLLAVO.Core.Security.BusinessObjects
{
    public class secRole
    {
        [Key]
        public Guid GuidRole { get; set; }
        /// <summary>
        /// Key form such as "admin"; RoleName holds the readable "Administrator".
        /// </summary>
        public string NameKey { get; set; }
        public string RoleName { get; set; }
    }
}
