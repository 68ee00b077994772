namespace SOLLAVO.Core.Api.Models
{
    public class Company
    {
        public string IdCompany { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Row id of the module-user-company link for this company.
        /// </summary>
        public string IdAppUserCompany { get; set; }
    }
}
