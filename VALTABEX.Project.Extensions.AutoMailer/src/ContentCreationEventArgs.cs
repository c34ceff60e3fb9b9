using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    /// <summary>
    /// What a content handler hands back for a profile's mail: a handler sets the mail data, or
    /// cancels the mail.
    /// </summary>
    public class ContentCreationEventArgs : CancelEventArgs
    {
        public ContentCreationEventArgs(DateTime executionTime)
        {
            ExecutionTime = executionTime;
            Attachments = new List<AutoMailerAttachment>();
        }

        /// <summary>
        /// When the schedule fired.
        /// </summary>
        public DateTime ExecutionTime { get; private set; }

        /// <summary>
        /// Name shown for the sender address.
        /// </summary>
        public string DisplayName { get; private set; }

        public string Subject { get; private set; }

        public string Body { get; private set; }

        public List<AutoMailerAttachment> Attachments { get; private set; }

        public bool MailDataSet { get; private set; }

        public void SetMailData(string displayName, string subject, string body, params AutoMailerAttachment[] attachments)
        {
            DisplayName = displayName;
            Subject = subject;
            Body = body;
            Attachments.AddRange(attachments);
            MailDataSet = true;
        }
    }
}
