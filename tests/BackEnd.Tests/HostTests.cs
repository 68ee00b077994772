/*
 * Checks the hosted program itself. Registering a user creates the database file. The home route
 * redirects a host mapped to a module and otherwise answers ok. The sample values routes answer at
 * their paths.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using SOLLAVO.Core.Cache;
using SOLLAVO.Core.DAL;
using SOLLAVO.Core.Security.BusinessObjects;
using Xunit;

namespace BackEnd.Tests
{
    public class HostTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory app;

        public HostTests(AppFactory app)
        {
            this.app = app;
        }

        [Fact]
        public async Task ServiceStartsAndCreatesItsStore()
        {
            var answer = await app.Register("store@x.com");

            Assert.True(File.Exists(app.DatabasePath));
            Assert.Equal("success", (string)answer["status"]);
        }

        [Fact]
        public async Task HomeRedirectsTheHostOfAModuleElseAnswersOk()
        {
            // shop.example becomes the domain of module shop. nohome is then added straight to the
            // store with its own domain.
            app.AddModuleWithRoles(Guid.Empty, "shop", "shop.example");
            using (var db = new DataContext())
            {
                db.Add(new secModule() { GuidModule = Guid.NewGuid(), ModuleKey = "nohome", IsAllowed = true, DomainApp = "nohome.example" });
                db.SaveChanges();
            }
            // Sets the global domains-app cache entry to null so that a list cached before the new
            // modules were added is not used.
            Caching.SetToGlobal(null, "domains-app");

            var plain = await app.Client.GetAsync("http://localhost/");
            var module = await app.Client.GetAsync("http://shop.example/");

            Assert.Equal("ok", await plain.Content.ReadAsStringAsync());
            // A host whose module was added directly is expected to answer ok rather than
            // redirect.
            Assert.Equal("ok", await app.Client.GetStringAsync("http://nohome.example/"));
            Assert.Equal(HttpStatusCode.Redirect, module.StatusCode);
            // The redirect target is built from the module key, as /shop/home.
            Assert.Equal("/shop/home", module.Headers.Location.ToString());
        }

        [Fact]
        public async Task ValuesAnswerAtTheirRoutes()
        {
            var post = await app.Client.PostAsync("/values", new StringContent("\"x\"", Encoding.UTF8, "application/json"));

            Assert.Equal("[\"value1\",\"value2\"]", await app.Client.GetStringAsync("/values/get"));
            Assert.Equal("value", await app.Client.GetStringAsync("/values/7"));
            Assert.Equal(HttpStatusCode.OK, post.StatusCode);
        }
    }
}
