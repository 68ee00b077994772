namespace SOLLAVO.Core.Api.Models
{
    /// <summary>
    /// Log-in by password or by e-mailed code.
    /// </summary>
    public class ApiUserLoginData : IApiUserLoginBasicData
    {
        public string Code { get; set; }
        public string IdCompany { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AppKey { get; set; }
        public bool GetCompanyRoles { get; set; }
    }
}
