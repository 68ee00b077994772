/*
 * Declares login fields (username, password, company id, code and app key) plus a GetCompanyRoles
 * flag.
 */
namespace SOLLAVO.Core.Api.Models
{
    public interface IApiUserLoginBasicData
    {
        string Code { get; set; }
        string IdCompany { get; set; }
        string Username { get; set; }
        string Password { get; set; }
     
        string AppKey { get; set; }
        bool GetCompanyRoles { get; set; }
      

    }


}
