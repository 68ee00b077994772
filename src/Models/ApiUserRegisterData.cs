namespace SOLLAVO.Core.Api.Models
{
    /// <summary>
    /// Sign-up of a user, by password or through a provider.
    /// </summary>
    public class ApiUserRegisterData : ApiUserLoginData
    {
        public string Email { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string PhotoUrl { get; set; }
        public string Provider { get; set; }
        public string ProviderID { get; set; }
        public string ProviderToken { get; set; }
        public string FirebaseID { get; set; }
    }
}
