using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRa.Actions
{
    /// <summary>
    /// SMTP client settings and a one-message send, used for silence alerts.
    /// </summary>
    public class Email
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public bool EnableSsl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string From { get; set; }

        public async Task SendEmailAsync(string body, string subject, string to, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var client = new SmtpClient(Host, Port) { EnableSsl = EnableSsl })
            using (var message = new MailMessage(From, to, subject, body))
            {
                // Credentials are only sent when a username is set, so an open relay needs none.
                if (!string.IsNullOrEmpty(Username))
                {
                    client.Credentials = new NetworkCredential(Username, Password);
                }

                using (cancellationToken.Register(client.SendAsyncCancel))
                {
                    await client.SendMailAsync(message).ConfigureAwait(false);
                }
            }
        }
    }
}
