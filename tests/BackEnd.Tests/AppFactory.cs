using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLLAVO.Core.Api;
using SOLLAVO.Core.DAL;
using SOLLAVO.Core.Security.BusinessObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// The real program on its own SQLite file and mail folder, one per test class.
    /// </summary>
    public class AppFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// A fresh GUID per factory gives each test class its own database file.
        /// </summary>
        public string DatabasePath { get; } = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid() + ".db");
        /// <summary>
        /// Pickup folder: mail is written here as files rather than sent.
        /// </summary>
        public string MailDirectory { get; protected set; } = Path.Combine(Path.GetTempPath(), "backend-mail-" + Guid.NewGuid());
        /// <summary>
        /// Read in ConfigureWebHost, so a subclass must set it before Client is first used.
        /// </summary>
        protected bool FirebaseAuth { get; set; }

        private HttpClient client;
        /// <summary>
        /// Built on first use and then reused; redirects come back to the test as they are.
        /// </summary>
        public HttpClient Client => client ??= CreateClient(new WebApplicationFactoryClientOptions() { AllowAutoRedirect = false });

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // UseSetting overrides the app's own settings, so Program reads these values.
            builder.UseSetting("ConnectionStrings:Default", "Data Source=" + DatabasePath);
            builder.UseSetting("Smtp:PickupDirectory", MailDirectory);
            // bool.ToString gives "True" or "False", which GetValue<bool> parses back.
            builder.UseSetting("FirebaseAuth", FirebaseAuth.ToString());
        }

        public async Task<string> PostText(string url, object body, string bearer = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
            // With no bearer, the request goes out without an Authorization header.
            if (bearer != null)
            {
                request.Headers.Add("Authorization", "Bearer " + bearer);
            }
            // Returns the body whatever the status code.
            return await (await Client.SendAsync(request)).Content.ReadAsStringAsync();
        }

        public async Task<JToken> Post(string url, object body, string bearer = null)
        {
            // JToken.Parse throws on a body that is not JSON, including an empty one.
            return JToken.Parse(await PostText(url, body, bearer));
        }

        public async Task<JToken> Register(string email, string password = "secret1", string appKey = "app1")
        {
            // Guid.Empty, "secret1" and "Ana Lopez" are the values the account tests assert
            // against.
            return await Post("/Auth/Register", new { Email = email, Password = password, IdCompany = Guid.Empty.ToString(), AppKey = appKey, FullName = "Ana Lopez" });
        }

        /// <summary>
        /// A module with two companies where the user holds a role, the second selected last.
        /// </summary>
        public (secModule module, secCompany first, secCompany second) AddModuleWithRoles(Guid guidUser, string moduleKey, string domain = null)
        {
            var module = new secModule() { GuidModule = Guid.NewGuid(), ModuleKey = moduleKey, IsAllowed = true, DomainApp = domain, HomeAppPath = "/" + moduleKey + "/home" };
            var role = new secRole() { GuidRole = Guid.NewGuid(), NameKey = "admin", RoleName = "Administrator" };
            var first = new secCompany() { GuidCompany = Guid.NewGuid(), Name = "Acme" };
            var second = new secCompany() { GuidCompany = Guid.NewGuid(), Name = "Globex" };
            using (var db = new DataContext())
            {
                db.AddRange(module, role, first, second);
                // Guid.Empty adds the module and companies with no links to any user.
                if (guidUser != Guid.Empty)
                {
                    // The second link gets the later date, so Globex counts as selected last.
                    db.AddRange(new secUserCompany() { GuidUserCompany = Guid.NewGuid(), GuidUser = guidUser, GuidCompany = first.GuidCompany, GuidModule = module.GuidModule, GuidRole = role.GuidRole, LastSelectedDate = new DateTime(2026, 1, 1) },
                        new secUserCompany() { GuidUserCompany = Guid.NewGuid(), GuidUser = guidUser, GuidCompany = second.GuidCompany, GuidModule = module.GuidModule, GuidRole = role.GuidRole, LastSelectedDate = new DateTime(2026, 2, 1) });
                }
                db.SaveChanges();
            }
            return (module, first, second);
        }
    }
}
