using VALTABEX.Interface.Project.Events.Alarm;

namespace VALTABEX.Interface.Project.Configuration.Alarm
{
    /// <summary>
    /// Adds sending settings and optional mailbox checking settings on top of the shared alarm
    /// device contract.
    /// </summary>
    public interface IMailReceiver : IAlarmDevice
    {
        /// <summary>
        /// The main target address in an Smtp environment
        /// </summary>
        string ReceiverAddress { get; set; }

        /// <summary>
        /// The Sender address as defined by SMTP
        /// </summary>
        string SenderAddress { get; set; }

        /// <summary>
        /// Specifies whether to use ESMTP authentication
        /// </summary>
        bool ESMTP { get; set; }

        /// <summary>
        /// The SMTP server name
        /// </summary>
        string SMTPServer { get; set; }

        /// <summary>
        /// The SMTP login user name
        /// </summary>
        string SMTPLogin { get; set; }

        /// <summary>
        /// The SMTP Authentiation password
        /// </summary>
        string SMTPPassword { get; set; }

        /// <summary>
        /// An IMAP or POP3 server the sent messages might be checked out
        /// </summary>
        string PopServer { get; set; }

        /// <summary>
        /// Login user name for the POP server
        /// </summary>
        string PopLogin { get; set; }

        /// <summary>
        /// Login authentication password for the POP server
        /// </summary>
        string PopPassword { get; set; }
        /// <summary>
        /// The shorter overloads take fewer inputs: without MessageTemplate, and with no alarm at
        /// all.
        /// </summary>
        string CreateMessageFromAlarm(IDataAlarm NewAlarm, string MessageTemplate);
        string CreateMessageFromAlarm(IDataAlarm NewAlarm);
        string CreateMessageFromAlarm();
    }
}
