using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;
using SOLLAVO.Core.My;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Security.BR.Custom
{
    /// <summary>
    /// Account mails, sent through SMTP or written to the pickup directory.
    /// </summary>
    public class EmailManBR
    {
        public static EmailManBR Instance { get; } = new EmailManBR();

        /// <summary>
        /// The Smtp section of the settings (Host, Port, From, PickupDirectory); set at start.
        /// </summary>
        public static IConfiguration Smtp { get; set; }

        /// <summary>
        /// Stores a new 6-digit code for the user with that e-mail and mails it, with a link to
        /// returnUrl carrying e-mail and code when one is given. isExist tells whether the user
        /// exists; false is returned when there is none or the mail could not be sent.
        /// </summary>
        public bool SendPasswordReset(string email, ref bool isExist, string appKey, string returnUrl, ContextRequest contextRequest)
        {
            var name = email?.ToLower();
            var user = secUsersBR.Instance.GetBy(p => p.Email.ToLower() == name).FirstOrDefault();
            isExist = user != null;
            if (user == null)
            {
                return false;
            }

            user.EmailCodeVerirication = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            secUsersBR.Instance.UpdateAgile(user, new[] { secUser.PropertyNames.EmailCodeVerirication });

            var body = "Your password recovery code is " + user.EmailCodeVerirication + ".";
            if (!string.IsNullOrEmpty(returnUrl))
            {
                body += "\r\n" + returnUrl + (returnUrl.Contains("?") ? "&" : "?") + "email=" + Uri.EscapeDataString(user.Email) + "&code=" + user.EmailCodeVerirication;
            }

            try
            {
                using (var client = new SmtpClient(Smtp["Host"], int.Parse(Smtp["Port"] ?? "25")))
                using (var message = new MailMessage(Smtp["From"], user.Email, "Password recovery", body))
                {
                    if (!string.IsNullOrEmpty(Smtp["PickupDirectory"]))
                    {
                        client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        client.PickupDirectoryLocation = Directory.CreateDirectory(Smtp["PickupDirectory"]).FullName;
                    }
                    client.Send(message);
                }
                return true;
            }
            catch (Exception e)
            {
                EventLog.Exception(e, contextRequest);
                return false;
            }
        }
    }
}
