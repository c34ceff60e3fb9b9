using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    /// <summary>
    /// The SMTP server the profiles' mails are sent through.
    /// </summary>
    public class MailServer
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public bool EnableSsl { get; set; }

        /// <summary>
        /// Without a user name the mail is sent without logging in.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }

        public string DefaultSenderMailAddress { get; set; }

        /// <summary>
        /// Sends one mail from the default sender to all recipients. Once it has gone, or failed,
        /// the attachments are closed and the source files marked for it are deleted; a failure is
        /// logged.
        /// </summary>
        public Task SendMailAsync(List<Recipient> recipients, string displayName, string subject, string body, List<AutoMailerAttachment> attachments)
        {
            MailMessage message = new MailMessage();
            SmtpClient client = new SmtpClient(Host, Port);
            Task sending;
            try
            {
                message.From = new MailAddress(DefaultSenderMailAddress, displayName);
                foreach (Recipient recipient in recipients)
                {
                    message.To.Add(new MailAddress(recipient.MailAddress, recipient.Name));
                }
                message.Subject = subject;
                message.Body = body;
                foreach (AutoMailerAttachment attachment in attachments)
                {
                    message.Attachments.Add(attachment);
                }

                client.EnableSsl = EnableSsl;
                if (!string.IsNullOrEmpty(UserName))
                {
                    client.Credentials = new NetworkCredential(UserName, Password);
                }
                sending = client.SendMailAsync(message);
            }
            catch
            {
                release(message, client, attachments);
                throw;
            }

            return sending.ContinueWith(sent =>
            {
                release(message, client, attachments);
                if (sent.IsFaulted)
                {
                    VALTABEX.Interface.Static.DebugEngine.CreateLogEntry("[MailServer.SendMailAsync] " + sent.Exception.GetBaseException().Message, System.Diagnostics.EventLogEntryType.Error);
                    throw sent.Exception.GetBaseException();
                }
            });
        }

        /// <summary>
        /// Closes the mail and its attachments (the mail does not close them) and deletes the
        /// source files marked for it.
        /// </summary>
        private static void release(MailMessage message, SmtpClient client, List<AutoMailerAttachment> attachments)
        {
            message.Dispose();
            client.Dispose();
            foreach (AutoMailerAttachment attachment in attachments)
            {
                attachment.Dispose();
                if (attachment.DeleteSourceFileAfterSend)
                {
                    File.Delete(attachment.SourceFile);
                }
            }
        }
    }
}
