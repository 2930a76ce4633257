using System.Net.Mail;
using System.Threading.Tasks;

namespace TellaVio.Client.Libs
{
    /// <summary>
    /// Sends mail through the cloud e-mail account AdminUsername/AdminPassword. The cloud mail
    /// service is an outside host that is not here; this stand-in delivers each message as an .eml
    /// file into the pickup folder (CloudEmailPickupFolder, else a temp folder), the sender being
    /// the account name.
    /// </summary>
    public class EmailUserHelper
    {
        public static string PickupFolder { get; set; }

        public EmailUserHelper(string adminUsername, string adminPassword)
        {
            AdminUsername = adminUsername;
            AdminPassword = adminPassword;
        }

        public string AdminUsername { get; set; }

        public string AdminPassword { get; set; }

        public async Task SendEmail(string subject, string body, string to)
        {
            if (string.IsNullOrWhiteSpace(AdminUsername) || string.IsNullOrEmpty(AdminPassword))
            {
                throw new System.InvalidOperationException("The cloud e-mail account is not set.");
            }
            var folder = string.IsNullOrEmpty(PickupFolder) ? Path.Combine(Path.GetTempPath(), "tellavio-cloud-mail") : PickupFolder;
            Directory.CreateDirectory(folder);
            var from = AdminUsername.Contains('@') ? AdminUsername : AdminUsername + "@cloud-mail.invalid";
            using var message = new MailMessage(from, to, subject, body) { IsBodyHtml = true };
            using var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = folder };
            await smtp.SendMailAsync(message);
        }
    }
}
