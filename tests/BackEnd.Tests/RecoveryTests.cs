/*
 * Tests password recovery by mail. A registered address gets a mail in the pickup directory with a
 * six-digit code and a reset link, and that code then logs in. An unknown address sends no mail.
 * BrokenMailFactory makes the pickup directory unwritable, so sending fails.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace BackEnd.Tests
{
    public class RecoveryTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory app;

        public RecoveryTests(AppFactory app)
        {
            this.app = app;
        }

        [Fact]
        public async Task RecoveryMailsACodeThatThenLogsIn()
        {
            await app.Register("lost@x.com");

            // The email is sent with different casing, and the mail still goes to the lowercase
            // address.
            var answer = await app.Post("/Auth/RecoveryPassword?ReturnUrl=https%3A%2F%2Fapp.example%2Freset", new { Email = "Lost@x.com", AppKey = "app1" });

            Assert.Equal("success", (string)answer["status"]);
            // Single requires exactly one mail file. Removing quoted-printable soft line breaks
            // and decoding =3D lets the reset link be matched in one piece.
            var mail = File.ReadAllText(Directory.GetFiles(app.MailDirectory).Single()).Replace("=\r\n", "").Replace("=3D", "=");
            Assert.Contains("To: lost@x.com", mail);
            // Takes the first standalone run of six digits as the code.
            var code = Regex.Match(mail, @"\b\d{6}\b").Value;
            // The ReturnUrl from the query gets the URL-encoded email and the code appended.
            Assert.Contains("https://app.example/reset?email=lost%40x.com&code=" + code, mail);
            Assert.Equal("success", (string)(await app.Post("/Auth/Login", new { Username = "lost@x.com", Code = code }))["status"]);
        }

        [Fact]
        public async Task RecoveryOfAnUnknownEmailSendsNothing()
        {
            var answer = await app.Post("/Auth/RecoveryPassword", new { Email = "nobody@x.com", UseCode = true });

            Assert.Equal("email-not-exist", (string)answer["message"]);
            // Passes whether the directory was never created or is empty.
            Assert.False(Directory.Exists(app.MailDirectory) && Directory.GetFiles(app.MailDirectory).Length > 0);
        }
    }

    /// <summary>
    /// A pickup directory that is a file, so no mail can be written.
    /// </summary>
    public class BrokenMailFactory : AppFactory
    {
        public BrokenMailFactory()
        {
            // GetTempFileName creates an empty file and returns its path, so using that path as a
            // directory makes the mail write fail.
            MailDirectory = Path.GetTempFileName();
        }
    }

    public class RecoveryFailureTests : IClassFixture<BrokenMailFactory>
    {
        private readonly BrokenMailFactory app;

        public RecoveryFailureTests(BrokenMailFactory app)
        {
            this.app = app;
        }

        [Fact]
        public async Task RecoveryAnswersUnknownWhenTheMailCannotBeSent()
        {
            await app.Register("unsent@x.com");

            var answer = await app.Post("/Auth/RecoveryPassword", new { Email = "unsent@x.com" });

            // A send failure is reported as unknown rather than as an exception.
            Assert.Equal("unknown", (string)answer["message"]);
        }
    }
}
