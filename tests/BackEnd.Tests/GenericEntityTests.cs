/*
 * Drives the /GenericEntity actions as a signed-in user and compares the text each one answers.
 * The tests cover the happy path, a bad token, a missing or foreign company, and query-driven
 * response formats. SignIn fills the shared token and company fields, so each test calls it before
 * using them in a request body.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace BackEnd.Tests
{
    public class GenericEntityTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory app;
        private string token;
        private string company;

        public GenericEntityTests(AppFactory app)
        {
            this.app = app;
        }

        /// <summary>
        /// A logged-in user holding a role in two companies of module "inv".
        /// </summary>
        private async Task SignIn()
        {
            // A random email keeps users apart, because the fixture and its store are shared by
            // every test in the class.
            var email = Guid.NewGuid().ToString("N") + "@x.com";
            var id = Guid.Parse((string)(await app.Register(email))["data"]["IdUser"]);
            // Only the first of the companies that AddModuleWithRoles returns is used.
            company = app.AddModuleWithRoles(id, "inv").first.GuidCompany.ToString();
            token = (string)(await app.Post("/Auth/Login", new { Username = email, Password = "secret1" }))["data"]["Token"];
        }

        private async Task<string> Call(string action, object body, string bearer = null)
        {
            // When bearer is given it goes to PostText separately from the body. The Get call uses
            // it that way instead of a Token field.
            return await app.PostText("/GenericEntity/" + action, body, bearer);
        }

        [Fact]
        public async Task WithTokenAndCompanyEveryActionReachesItsHook()
        {
            await SignIn();
            var body = new { Token = token, CompanyId = company, AppKey = "inv" };

            // The expected strings pin each hook's default answer exactly, whether that is an
            // envelope, a count or an empty body.
            Assert.Equal("{\"status\":\"success\",\"reason\":\"\",\"message\":\"\",\"data\":null}", await Call("GetModel", body));
            Assert.Equal("0", await Call("GetCount", body));
            Assert.Equal("", await Call("Get", new { CompanyId = company, AppKey = "inv" }, token));
            Assert.Equal("{\"status\":\"success\"}", await Call("Create", body));
            Assert.Equal("", await Call("Update", body));
            Assert.Equal("", await Call("Delete", new { Token = token, CompanyId = company, ItemKeys = new[] { "1" } }));
            // Naming AcceptedAtRoute as the method is expected to answer text that contains
            // MissingMethodException.
            Assert.Contains("MissingMethodException", await Call("CustomMethod", new { Token = token, CompanyId = company, AppKey = "inv", MethodName = "AcceptedAtRoute" }));
        }

        [Fact]
        public async Task WithoutAValidTokenEachActionAnswersItsError()
        {
            await SignIn();
            var body = new { Token = "not-a-token", CompanyId = company, AppKey = "inv" };

            Assert.Contains("credentials-or-token-not-valid", await Call("GetModel", body));
            // Get with no token at all answers credentials-or-token-not-valid.
            Assert.Contains("credentials-or-token-not-valid", await Call("Get", new { CompanyId = company }));
            Assert.Contains("not-authorized", await Call("Create", body));
            Assert.Contains("not-authorized", await Call("Delete", body));
            Assert.Contains("not-authorized", await Call("GetCount?v=2", body));
            // With v=2, GetCount and Update answer the not-authorized code. Without it, Update
            // answers the plain JSON string checked on the next line.
            Assert.Contains("not-authorized", await Call("Update?v=2", body));
            Assert.Equal("\"Not authorized\"", await Call("Update", body));
            Assert.Contains("not-authorized", await Call("CustomMethod", body));
        }

        [Fact]
        public async Task CompanyMustBeGivenAndHoldTheUsersRole()
        {
            await SignIn();
            // The roles of this company's module are tied to an empty user id, so the signed-in
            // user holds no role there.
            var stranger = app.AddModuleWithRoles(Guid.Empty, "other").first.GuidCompany.ToString();

            Assert.Contains("companyid-not-defined", await Call("GetModel", new { Token = token, AppKey = "inv" }));
            Assert.Contains("companyid-not-defined", await Call("Get", new { Token = token, AppKey = "inv" }));
            Assert.Contains("not-allowed-in-company", await Call("GetModel", new { Token = token, CompanyId = stranger, AppKey = "inv" }));
            // The user's own company under a different app key is refused as well, so the role
            // must match both the company and the module.
            Assert.Contains("not-allowed-in-company", await Call("Get", new { Token = token, CompanyId = company, AppKey = "other" }));
            Assert.Contains("not-allowed-in-company", await Call("CustomMethod", new { Token = token, CompanyId = stranger, AppKey = "inv", MethodName = "Nothing" }));
        }

        [Fact]
        public async Task ResponseModesFollowTheQuery()
        {
            await SignIn();
            var body = new { Token = token, CompanyId = company, AppKey = "inv" };

            // rok=1 answers the bare text ok, and adding resultFormat=json turns it into a JSON
            // string.
            Assert.Equal("ok", await Call("GetModel?rok=1", body));
            Assert.Equal("\"ok\"", await Call("GetModel?rok=1&resultFormat=json", body));
            // ignorenulls drops the null data member from the envelope.
            Assert.Equal("{\"status\":\"success\",\"reason\":\"\",\"message\":\"\"}", await Call("GetModel?ignorenulls=true", body));
            Assert.Equal("\"0\"", await Call("GetCount?format=json", body));
        }
    }
}
