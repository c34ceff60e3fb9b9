using System;
using System.Runtime.Serialization;

using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Alarm;
using VALTABEX.Interface.Project.Events.Alarm;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

namespace VALTABEX.Project.Configuration.Alarm
{
    /// <summary>
    /// Alarm receiver holding mail server settings, with both passwords stored encrypted, that
    /// turns an alarm into message text.
    /// </summary>
    [Serializable()]
    public class MailReceiver : AlarmDevice, IMailReceiver
    {

        // private fields

        private bool _ESMTP = false;
        private string _ReceiverAddress = string.Empty;
        private string _SenderAddress = string.Empty;
        private string _PopLogin = string.Empty;
        private string _PopPassword = string.Empty;
        private string _PopServer = string.Empty;
        private string _SMTPLogin = string.Empty;
        private string _SMTPPassword = string.Empty;
        private string _SMTPServer = string.Empty;
        /// <summary>
        /// Not serialized, so a deserialized instance always gets this default template.
        /// </summary>
        private string _MessageTemplate = "Alarm Description: {Description}";

        // lifetime management

        /// <summary>
        /// Standard constructor for mail client instances.
        /// </summary>
        public MailReceiver()
        {
            _DeviceType = AlarmDeviceType.MailReceiver;
        }

        /// <summary>
        ///  Clone/dematerialization constructor.
        /// </summary>
        /// <param name="FieldData"></param>
        /// <param name="Context"></param>
        internal MailReceiver(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            // Any missing or mistyped entry is logged, not thrown, so the fields read before the
            // failure keep the stored values and the rest stay empty.
            try
            {
                _ESMTP = (bool)FieldData.GetValue("_ESMTP", typeof(bool));
                _PopLogin = (string)FieldData.GetValue("_PopLogin", typeof(string));
                // The stored value is the encrypted form and is restored without being decrypted.
                _PopPassword = (string)FieldData.GetValue("_PopPassword", typeof(string));
                _PopServer = (string)FieldData.GetValue("_PopServer", typeof(string));
                _SMTPLogin = (string)FieldData.GetValue("_SMTPLogin", typeof(string));
                _SMTPPassword = (string)FieldData.GetValue("_SMTPPassword", typeof(string));
                _SMTPServer = (string)FieldData.GetValue("_SMTPServer", typeof(string));
                _ReceiverAddress = (string)FieldData.GetValue("_ReceiverAddress", typeof(string));
                _SenderAddress = (string)FieldData.GetValue("_SenderAddress", typeof(string));
            }
            catch (Exception e)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        // serialization methods

        /// <summary>
        /// Serves the object serialization for cloning purposes, not intended for user implementation.
        /// </summary>
        /// <param name="FieldData">Object data</param>
        /// <param name="Context">Destination</param>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_ESMTP", _ESMTP);
            FieldData.AddValue("_PopLogin", _PopLogin);
            // The encrypted values are written as stored, so the serialized data never holds the
            // plain passwords.
            FieldData.AddValue("_PopPassword", _PopPassword);
            FieldData.AddValue("_PopServer", _PopServer);
            FieldData.AddValue("_SMTPLogin", _SMTPLogin);
            FieldData.AddValue("_SMTPPassword", _SMTPPassword);
            FieldData.AddValue("_SMTPServer", _SMTPServer);
            FieldData.AddValue("_ReceiverAddress", _ReceiverAddress);
            FieldData.AddValue("_SenderAddress", _SenderAddress);
        }

        // public methods

        /// <summary>
        /// Flag indicates whether eSMTP shall be used on the SMTP server.
        /// </summary>
        public bool ESMTP
        {
            get { return _ESMTP; }
            set
            {
                _ESMTP = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// The email address which will be used as receiver.
        /// </summary>
        public string ReceiverAddress
        {
            get { return _ReceiverAddress; }
            set
            {
                _ReceiverAddress = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// The sender address, most mail servers do not accept unknown senders.
        /// </summary>
        public string SenderAddress
        {
            get { return _SenderAddress; }
            set
            {
                _SenderAddress = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// Login for POP3 mail retrieval, if not needed, keep this property empty.
        /// </summary>
        public string PopLogin
        {
            get { return _PopLogin; }
            set
            {
                _PopLogin = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// Password for POP3 mail retrieval, if not needed, keep this property empty.
        /// </summary>
        public string PopPassword
        {
            // The key is this receiver's ID, so the stored value can be read back only while _ID
            // matches the one used when the password was set.
            get { return Tools.DecryptString(_PopPassword, _ID); }
            set
            {
                // An ID change after this point leaves a value that can no longer be decrypted
                // with the new ID.
                _PopPassword = Tools.EncryptString(value, _ID);
                _RecordItemChange();
            }
        }

        /// <summary>
        /// The POP3 server to use for communication, example: mail.gmx.de
        /// </summary>
        public string PopServer
        {
            get { return _PopServer; }
            set
            {
                _PopServer = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// Login for the SMTP server, if not needed, keep this property empty.
        /// </summary>
        public string SMTPLogin
        {
            get { return _SMTPLogin; }
            set
            {
                _SMTPLogin = value;
                _RecordItemChange();
            }
        }
        
        /// <summary>
        /// Password for the SMTP server, if not needed, keep this property empty.
        /// </summary>
        public string SMTPPassword
        {
            get { return Tools.DecryptString(_SMTPPassword, _ID); }
            set
            {
                _SMTPPassword = Tools.EncryptString(value, _ID);
                _RecordItemChange();
            }
        }

        /// <summary>
        /// The name of the SMTP server to use, without the http:// prefix, example: smtp.gmx.de
        /// </summary>
        public string SMTPServer
        {
            get { return _SMTPServer; }
            set
            {
                _SMTPServer = value;
                _RecordItemChange();
            }
        }

        public string CreateMessageFromAlarm(IDataAlarm NewAlarm, string MessageTemplate)
        {
            // Returns an empty string for a null alarm; otherwise the alarm fills in the template.
            return NewAlarm == null ? string.Empty : NewAlarm.ToString(MessageTemplate);
        }

        public string CreateMessageFromAlarm(IDataAlarm NewAlarm)
        {
            return CreateMessageFromAlarm(NewAlarm, _MessageTemplate);
        }

        public string CreateMessageFromAlarm()
        {
            // Uses the alarm stored by the last HandleAlarmEvent; gives an empty string until one
            // arrives.
            return CreateMessageFromAlarm(_NewAlarm, _MessageTemplate);
        }

        /// <summary>
        /// Is invoked by the alarm engine to forward new alarms to a receiver.
        /// </summary>
        /// <param name="NewAlarm">Incoming alarm</param>
        /// <param name="HostingProject">Source project</param>
        /// <returns>TRUE if handling was successful, FALSE otherwise</returns>
        public override bool HandleAlarmEvent(IDataAlarm NewAlarm, IBCONProject HostingProject)
        {
            // Nothing is sent here; the alarm and project are only stored for a later
            // CreateMessageFromAlarm call, and each new alarm replaces the previous one.
            _NewAlarm = NewAlarm;
            _HostingProject = HostingProject;

            return true;
        }

        /// <summary>
        /// Not serialized, so a clone or restored instance has no stored alarm.
        /// </summary>
        private IDataAlarm _NewAlarm;
        private IBCONProject _HostingProject;
    }
}
