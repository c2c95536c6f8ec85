/*
 * Builds a plain-text message from the user's address to the support address held in settings and
 * sends it over SMTP with MailKit. Any failure, from an address that cannot be parsed to a refused
 * login, is logged and gives false, so callers cannot tell the causes apart.
 */
using System;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MileNor.DataAccess;
using MimeKit;

namespace MileNor.Helper
{
    /// <summary>
    /// Sends the contact form's message from the user's address to the support address over SMTP;
    /// the server, its port and the support address are application settings.
    /// </summary>
    public class MailClient
    {
        public async Task<bool> SendMail(string Email, string Password, string Subject, string Body)
        {
            try
            {
                var message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse(Email));
                message.To.Add(MailboxAddress.Parse(Properties.Settings.Default.SupportEmail));
                message.Subject = Subject;
                message.Body = new TextPart("plain") { Text = Body };
                using (var client = new SmtpClient())
                {
                    // With Auto, MailKit uses SSL on connect for port 465 and otherwise upgrades
                    // with STARTTLS when the server offers it.
                    await client.ConnectAsync(Properties.Settings.Default.SmtpServer, Properties.Settings.Default.SmtpPort, SecureSocketOptions.Auto);
                    // A server that advertises no AUTH extension gets the message without the
                    // password being used.
                    if (client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                    {
                        await client.AuthenticateAsync(Email, Password);
                    }
                    await client.SendAsync(message);
                    await client.DisconnectAsync(true);
                }
                return true;
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "SendMail() func");
                return false;
            }
        }
    }
}
