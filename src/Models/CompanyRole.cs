using System;

namespace SOLLAVO.Core.Api.Models
{
    public class CompanyRole
    {
        /// <summary>
        /// Ids stay Guids here, while Company carries them as strings.
        /// </summary>
        public Guid GuidCompany { get; set; }
        public string CompanyName { get; set; }
        public Guid GuidRole { get; set; }
        public string RoleNameKey { get; set; }
        public string RoleName { get; set; }
        public DateTime? LastSelectedDate { get; set; }
    }
}
