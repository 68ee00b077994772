/*
 * Tests the program's Firebase-backed logins against the Auth emulator named in
 * FIREBASE_AUTH_EMULATOR_HOST. FirebaseFactory turns FirebaseAuth on and, in its constructor,
 * writes a service-account file and an API key for two app keys. The tests create accounts at the
 * emulator, post to the provider and password login endpoints, and check both the JSON answers and
 * the stored user rows. AuthOf reaches the FirebaseApp the program registered under an app key, so
 * token checks and user lookups run against the same project the program used.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;
using FirebaseAdmin;
using FirebaseAdmin.Auth;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLLAVO.Core.Security.BR;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// FirebaseAuth on, with a new service-account key and web API key for app "fbapp" (project
    /// demo-backend) and app "fbapp2" (project demo-other), against the Auth emulator that
    /// FIREBASE_AUTH_EMULATOR_HOST names.
    /// </summary>
    public class FirebaseFactory : AppFactory
    {
        public FirebaseFactory()
        {
            FirebaseAuth = true;
            // The two app keys point at different projects, so
            // LoginWithFirebaseOnKeepsEachAppsOwnProject can tell whether each user lands in its
            // own app's project.
            foreach (var (appKey, project) in new[] { ("fbapp", "demo-backend"), ("fbapp2", "demo-other") })
            {
                // CreateDirectory returns the existing directory when it is already there, so
                // constructing the factory again overwrites the files instead of failing.
                var keys = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keys", appKey)).FullName;
                File.WriteAllText(Path.Combine(keys, "firebase_api_key.txt"), "test-api-key");
                // Each construction generates a new 2048-bit RSA key, exported as PKCS#8 PEM, so
                // the file parses as a service-account credential for the given project.
                File.WriteAllText(Path.Combine(keys, "firebase_admin_sdk.json"), JsonConvert.SerializeObject(new
                {
                    type = "service_account",
                    project_id = project,
                    private_key_id = "test-key",
                    private_key = RSA.Create(2048).ExportPkcs8PrivateKeyPem(),
                    client_email = "tests@" + project + ".iam.gserviceaccount.com",
                    client_id = "1",
                    token_uri = "https://oauth2.googleapis.com/token"
                }));
            }
        }

        /// <summary>
        /// The Firebase Auth of the app that the program made for this app key.
        /// </summary>
        public static FirebaseAuth AuthOf(string appKey)
        {
            // The app key is used as the FirebaseApp name, so this only finds apps the program
            // created under exactly that name.
            return FirebaseAdmin.Auth.FirebaseAuth.GetAuth(FirebaseApp.GetInstance(appKey));
        }

        /// <summary>
        /// An account made at the emulator: its ID token and uid.
        /// </summary>
        public async Task<(string idToken, string uid)> SignUpAtEmulator(string email)
        {
            // The key query value is the same string written to firebase_api_key.txt.
            var url = "http://" + Environment.GetEnvironmentVariable("FIREBASE_AUTH_EMULATOR_HOST") + "/identitytoolkit.googleapis.com/v1/accounts:signUp?key=test-api-key";
            // The status code is not checked. A refused sign-up still parses as JSON, and the cast
            // then gives null for idToken and localId instead of throwing.
            var answer = JObject.Parse(await (await new HttpClient().PostAsJsonAsync(url, new { email, password = "secret1", returnSecureToken = true })).Content.ReadAsStringAsync());
            // localId is the uid the emulator gave the new account.
            return ((string)answer["idToken"], (string)answer["localId"]);
        }
    }

    /// <summary>
    /// IClassFixture shares one FirebaseFactory, and so one store and emulator, across these tests.
    /// Each test therefore uses its own emails and provider IDs.
    /// </summary>
    public class FirebaseTests : IClassFixture<FirebaseFactory>
    {
        private readonly FirebaseFactory app;

        public FirebaseTests(FirebaseFactory app)
        {
            this.app = app;
        }

        private Task<JToken> LoginWithProvider(string email, string providerId, string token, string uid, bool register, string photo = null)
        {
            // Only the email, provider ID, token, Firebase uid, register flag and photo vary. The
            // provider, app key fbapp and empty company GUID are fixed.
            return app.Post("/Auth/LoginWithProvider", new { Provider = "google", ProviderID = providerId, Email = email, DisplayName = "Ana Lopez", ProviderToken = token, FirebaseID = uid, Register = register, PhotoUrl = photo, AppKey = "fbapp", IdCompany = Guid.Empty.ToString() });
        }

        [Fact]
        public async Task ProviderSignUpThenLogIn()
        {
            var (token, uid) = await app.SignUpAtEmulator("provider@x.com");

            // The same account registers with one photo and then logs in with another, so the last
            // assertion shows that a login rewrites the stored avatar.
            var signUp = await LoginWithProvider("provider@x.com", "g-1", token, uid, true, "https://img/1.png");
            var login = await LoginWithProvider("provider@x.com", "g-1", token, uid, false, "https://img/2.png");

            Assert.Equal("success", (string)signUp["status"]);
            Assert.False(string.IsNullOrEmpty((string)signUp["data"]["TokenExpiresIn"]));
            Assert.Equal("g-1", (string)signUp["data"]["ProviderID"]);
            Assert.Equal(uid, (string)signUp["data"]["FirebaseID"]);
            Assert.Equal("success", (string)login["status"]);
            Assert.Equal((string)signUp["data"]["IdUser"], (string)login["data"]["IdUser"]);
            // Reads the provider link straight from the store by its provider ID.
            Assert.Equal("https://img/2.png", secUser_LoginProvidersBR.Instance.GetBy(p => p.IdUserProvider == "g-1")[0].AvatarUrl);
        }

        [Fact]
        public async Task ProviderLogInRefusesAMissingOrForeignTokenAndAnUnknownUser()
        {
            var (token, uid) = await app.SignUpAtEmulator("guarded@x.com");
            var (otherToken, _) = await app.SignUpAtEmulator("other@x.com");
            // Registering first makes the later refusals come from the token checks rather than
            // from an unknown user.
            await LoginWithProvider("guarded@x.com", "g-2", token, uid, true);

            Assert.Equal("token-provider", (string)(await LoginWithProvider("guarded@x.com", "g-2", null, uid, false))["message"]);
            // A valid emulator token that belongs to a different account is refused just like a
            // missing one.
            Assert.Equal("token-provider", (string)(await LoginWithProvider("guarded@x.com", "g-2", otherToken, uid, false))["message"]);
            // An unregistered email answers user-not-found even when the token is valid.
            Assert.Equal("user-not-found", (string)(await LoginWithProvider("nobody@x.com", "g-3", token, uid, false))["message"]);
            // Provider ID g-4 is registered with no token or uid. Logging in with that provider ID
            // but the guarded account's email and token is then refused.
            await LoginWithProvider("unlinked@x.com", "g-4", null, null, true);
            Assert.Equal("token-provider", (string)(await LoginWithProvider("guarded@x.com", "g-4", token, uid, false))["message"]);
        }

        [Fact]
        public async Task LoginWithFirebaseOnAnswersAnIdTokenOfTheUsersFirebaseAccount()
        {
            await app.Register("fire@x.com", "secret1", "fbapp");
            var login = new { Username = "fire@x.com", Password = "secret1", AppKey = "fbapp" };

            var first = (await app.Post("/Auth/Login", login))["data"];
            var second = (await app.Post("/Auth/Login", login))["data"];

            var uid = (string)first["FirebaseID"];
            // VerifyIdTokenAsync on fbapp's Auth proves that Token is an ID token from that
            // project whose uid is the answered FirebaseID.
            Assert.Equal(uid, (await FirebaseFactory.AuthOf("fbapp").VerifyIdTokenAsync((string)first["Token"])).Uid);
            Assert.False(string.IsNullOrEmpty((string)first["CustomToken"]));
            // The first login stores the uid on the user's row as UIDFirebase.
            Assert.Equal(uid, secUsersBR.Instance.GetBy(p => p.Email == "fire@x.com")[0].UIDFirebase);
            // The second login answers the same uid, so the Firebase account is made once and then
            // reused.
            Assert.Equal(uid, (string)second["FirebaseID"]);
            Assert.Equal(uid, (await FirebaseFactory.AuthOf("fbapp").VerifyIdTokenAsync((string)second["Token"])).Uid);
        }

        [Fact]
        public async Task LoginWithFirebaseOnKeepsEachAppsOwnProject()
        {
            await app.Register("one@x.com", "secret1", "fbapp");
            await app.Register("two@x.com", "secret1", "fbapp2");

            await app.Post("/Auth/Login", new { Username = "one@x.com", Password = "secret1", AppKey = "fbapp" });
            var second = (await app.Post("/Auth/Login", new { Username = "two@x.com", Password = "secret1", AppKey = "fbapp2" }))["data"];

            // The user of fbapp2 exists in fbapp2's project.
            Assert.Equal((string)second["FirebaseID"], (await FirebaseFactory.AuthOf("fbapp2").GetUserByEmailAsync("two@x.com")).Uid);
            // Looking up that user in fbapp's project throws, so it was not created there.
            await Assert.ThrowsAsync<FirebaseAuthException>(() => FirebaseFactory.AuthOf("fbapp").GetUserByEmailAsync("two@x.com"));
        }
    }
}
