using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SOLLAVO.Core.Security.BR;
using SOLLAVO.Core.Security.BusinessObjects;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// One AppFactory, and so one database, serves all these tests; each uses its own emails to
    /// avoid clashes.
    /// </summary>
    public class AccountTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory app;

        public AccountTests(AppFactory app)
        {
            this.app = app;
        }

        private Task<JToken> Login(object body)
        {
            return app.Post("/Auth/Login", body);
        }

        private static secUser StoredUser(string email)
        {
            // Single throws on zero or several matches, so it also checks that the email is
            // unique.
            return secUsersBR.Instance.GetBy(p => p.Email == email).Single();
        }

        [Fact]
        public async Task RegisterCreatesTheUserWithAHashedPasswordAndSplitName()
        {
            var answer = await app.Register("New@X.com");
            // Registration must succeed without IdCompany, AppKey or FullName too.
            var withoutCompany = await app.Post("/Auth/Register", new { Email = "solo@x.com", Password = "secret1" });

            Assert.Equal("success", (string)answer["status"]);
            Assert.Equal("success", (string)withoutCompany["status"]);
            Assert.Equal("new@x.com", (string)answer["data"]["Email"]);
            // FullName "Ana Lopez" is split at the space into first and last name.
            Assert.Equal("Ana", (string)answer["data"]["FirstName"]);
            Assert.Equal("Lopez", (string)answer["data"]["LastName"]);
            // Shows only that the plain text is not stored, not which hash is used.
            Assert.NotEqual("secret1", StoredUser("new@x.com").Password);
        }

        [Fact]
        public async Task RegisterRefusesATakenOrEmptyEmailAndHidesTheDetailOfAnException()
        {
            await app.Register("taken@x.com");
            // "x" is not a GUID, so registration fails inside and must answer only "exception".
            var broken = await app.Post("/Auth/Register", new { Email = "broken@x.com", Password = "secret1", IdCompany = "x" });

            Assert.Equal("email-not-available", (string)(await app.Register("TAKEN@x.com"))["message"]);
            Assert.Equal("email-or-password-is-empty", (string)(await app.Register("", ""))["message"]);
            Assert.Equal("exception", (string)broken["message"]);
            // No description field, so the exception's detail never reaches the client.
            Assert.Null(broken["description"]);
        }

        [Fact]
        public async Task IsEmailAvailableLooksAtEmailsInAnyCase()
        {
            await app.Register("known@x.com");

            Assert.Equal("email-available", (string)(await app.Post("/Auth/IsEmailAvailable", new { Email = "free@x.com" }))["message"]);
            Assert.Equal("email-not-available", (string)(await app.Post("/Auth/IsEmailAvailable", new { Email = "Known@X.com" }))["message"]);
        }

        [Fact]
        public async Task LoginByPasswordKeepsOneTokenAndRefusesAWrongOrEmptyPassword()
        {
            var id = (string)(await app.Register("login@x.com"))["data"]["IdUser"];

            // The mixed-case username still matches; AppKey is optional, as the second login omits
            // it.
            var first = await Login(new { Username = "Login@x.com", Password = "secret1", AppKey = "app1" });
            var second = await Login(new { Username = "login@x.com", Password = "secret1" });

            Assert.Equal("success", (string)first["status"]);
            Assert.Equal(id, (string)first["data"]["IdUser"]);
            Assert.Equal("Ana", (string)first["data"]["FirstName"]);
            Assert.False(string.IsNullOrEmpty((string)first["data"]["Token"]));
            // A second login reuses the first token rather than issuing a new one.
            Assert.Equal((string)first["data"]["Token"], (string)second["data"]["Token"]);
            Assert.Equal("invalid-username-password", (string)(await Login(new { Username = "login@x.com", Password = "wrong1" }))["message"]);
            // A missing Password counts as empty, not as wrong.
            Assert.Equal("email-or-password-is-empty", (string)(await Login(new { Username = "login@x.com" }))["message"]);
        }

        [Fact]
        public async Task LoginWithCompanyRolesListsEveryCompanyOfTheModule()
        {
            var id = Guid.Parse((string)(await app.Register("roles@x.com"))["data"]["IdUser"]);
            // Two companies in one module; Globex has the later LastSelectedDate.
            var (module, first, second) = app.AddModuleWithRoles(id, "crm");

            var answer = (await Login(new { Username = "roles@x.com", Password = "secret1", AppKey = "crm", GetCompanyRoles = true }))["data"];
            var again = (await Login(new { Username = "roles@x.com", Password = "secret1", AppKey = "crm", GetCompanyRoles = true, IdCompany = first.GuidCompany.ToString() }))["data"];

            // Sorted here because the answer's order is not part of the rule.
            Assert.Equal(new[] { "Acme", "Globex" }, answer["CompanyRoles"].Select(p => (string)p["CompanyName"]).OrderBy(p => p));
            Assert.All(answer["CompanyRoles"], p => Assert.Equal("Administrator", (string)p["RoleName"]));
            // With no IdCompany, the company selected last, Globex, is chosen.
            Assert.Equal(second.GuidCompany.ToString(), (string)answer["IdCompany"]);
            var rows = secModuleUserCompaniesBR.Instance.GetBy(p => p.GuidUser == id);
            // AddModuleWithRoles adds none of these rows, so login creates them, one per company
            // and no more after a second login.
            Assert.Equal(2, rows.Count);
            Assert.All(answer["Companies"], c => Assert.Equal(rows.Single(r => r.GuidCompany.ToString() == (string)c["IdCompany"]).GuidModuleUserCompany.ToString(), (string)c["IdAppUserCompany"]));
            // Naming IdCompany switches the chosen link to Acme's row.
            Assert.Equal(rows.Single(r => r.GuidCompany == first.GuidCompany).GuidModuleUserCompany.ToString(), (string)again["IdAppUserCompany"]);
            // The company list is the same whichever company is chosen.
            Assert.Equal(answer["Companies"].ToString(), again["Companies"].ToString());
        }

        [Fact]
        public async Task LoginByCodeTakesOnlyTheStoredCode()
        {
            await app.Register("code@x.com");
            var user = StoredUser("code@x.com");
            // The code is seeded straight into the store, since no mail is read here.
            user.EmailCodeVerirication = "123456";
            secUsersBR.Instance.UpdateAgile(user, new[] { secUser.PropertyNames.EmailCodeVerirication });

            Assert.Equal("success", (string)(await Login(new { Username = "code@x.com", Code = "123456" }))["status"]);
            // Any code other than the stored one is refused.
            Assert.Equal("invalid-username-password", (string)(await Login(new { Username = "code@x.com", Code = "654321" }))["message"]);
        }

        [Fact]
        public async Task ChangePasswordByOldPasswordOrByCode()
        {
            await app.Register("change@x.com");

            var byOld = await app.Post("/Auth/ChangePassword", new { Username = "change@x.com", OldPassword = "secret1", NewPassword = "second2" });
            // After the first change the password is second2, so secret1 no longer matches.
            var wrongOld = await app.Post("/Auth/ChangePassword", new { Username = "change@x.com", OldPassword = "secret1", NewPassword = "x" });
            var user = StoredUser("change@x.com");
            user.EmailCodeVerirication = "111222";
            secUsersBR.Instance.UpdateAgile(user, new[] { secUser.PropertyNames.EmailCodeVerirication });
            // With UseCode the stored code replaces the old password as proof.
            var byCode = await app.Post("/Auth/ChangePassword", new { Email = "change@x.com", Code = "111222", UseCode = true, NewPassword = "third3" });

            Assert.Equal("success", (string)byOld["status"]);
            Assert.Equal("invalid-username-password", (string)wrongOld["message"]);
            Assert.Equal("success", (string)byCode["status"]);
            // The code change replaced second2, so only third3 still works.
            Assert.Equal("invalid-username-password", (string)(await Login(new { Username = "change@x.com", Password = "second2" }))["message"]);
            Assert.Equal("success", (string)(await Login(new { Username = "change@x.com", Password = "third3" }))["status"]);
        }

        [Fact]
        public async Task ActivateAccountByCodeLetsAnInactiveUserLogIn()
        {
            await app.Register("inactive@x.com");
            var user = StoredUser("inactive@x.com");
            user.InactiveByCode = true;
            user.EmailCodeVerirication = "999000";
            secUsersBR.Instance.UpdateAgile(user, new[] { secUser.PropertyNames.InactiveByCode, secUser.PropertyNames.EmailCodeVerirication });
            var login = new { Username = "inactive@x.com", Password = "secret1" };

            var before = await Login(login);
            // Same digits in a different order must still fail.
            var wrong = await app.Post("/Auth/ActivateAccount", new { Username = "inactive@x.com", Code = "000999", UseCode = true });
            var right = await app.Post("/Auth/ActivateAccount", new { Username = "inactive@x.com", Code = "999000", UseCode = true });

            // An inactive user gets the same answer as a wrong password.
            Assert.Equal("invalid-username-password", (string)before["message"]);
            Assert.Equal("invalid-username-password", (string)wrong["message"]);
            Assert.Equal("success", (string)right["status"]);
            Assert.Equal("success", (string)(await Login(login))["status"]);
        }
    }
}
