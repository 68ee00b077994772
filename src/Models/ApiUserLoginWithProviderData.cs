namespace SOLLAVO.Core.Api.Models
{
    /// <summary>
    /// Log-in through a provider; Register signs up a user that the provider link does not find.
    /// </summary>
    public class ApiUserLoginWithProviderData : ApiUserRegisterData
    {
        public bool Register { get; set; }
    }
}
