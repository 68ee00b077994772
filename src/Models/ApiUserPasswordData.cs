namespace SOLLAVO.Core.Api.Models
{
    /// <summary>
    /// Change, recovery and activation; with UseCode the e-mailed code is the proof.
    /// </summary>
    public class ApiUserPasswordData : ApiUserLoginData
    {
        public string Email { get; set; }
        public bool UseCode { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
