/*
 * Holds one delivery channel's kind plus its address, detail, domain, host and account fields as a
 * configuration item. The fields travel through .NET custom serialization under keys equal to the
 * field names. The deserializing constructor and GetObjectData must use the same keys. Each
 * property setter stores its value and then calls _RecordItemChange.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Message;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Message
{
	/// <summary>
	/// One way of delivering a message: its kind and the address and account it uses.
	/// </summary>
	[Serializable]
	public class MessageChannel : ConfigurationBase, IMessageChannel
	{
		/// <summary>
		/// Starts as mctUnknown until a kind is set; the string fields start empty, not null.
		/// </summary>
		private MessageChannelType _ChannelType = MessageChannelType.mctUnknown;
		private string _Address = string.Empty;
		private string _Detail = string.Empty;
		private string _Domain = string.Empty;
		private string _Host = string.Empty;
		private string _Login = string.Empty;
		private string _Password = string.Empty;

		public MessageChannel()
		{
		}

		protected MessageChannel(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// Fields are read in this order. A missing or mistyped key stops the reads and is
			// logged as a warning, and that field and every later one keep their initial values.
			// For example, a stream without "_Domain" keeps the type, address and detail it read
			// but leaves domain, host, login and password empty.
			try
			{
				_ChannelType = (MessageChannelType)FieldData.GetValue("_ChannelType", typeof(MessageChannelType));
				_Address = (string)FieldData.GetValue("_Address", typeof(string));
				_Detail = (string)FieldData.GetValue("_Detail", typeof(string));
				_Domain = (string)FieldData.GetValue("_Domain", typeof(string));
				_Host = (string)FieldData.GetValue("_Host", typeof(string));
				_Login = (string)FieldData.GetValue("_Login", typeof(string));
				_Password = (string)FieldData.GetValue("_Password", typeof(string));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			// The base class writes its own fields first, and the keys added here must match those
			// read in the deserializing constructor.
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_ChannelType", _ChannelType);
			FieldData.AddValue("_Address", _Address);
			FieldData.AddValue("_Detail", _Detail);
			FieldData.AddValue("_Domain", _Domain);
			FieldData.AddValue("_Host", _Host);
			FieldData.AddValue("_Login", _Login);
			FieldData.AddValue("_Password", _Password);
		}

		public MessageChannelType ChannelType
		{
			get { return _ChannelType; }
			// _RecordItemChange runs on every set, after the field changes, even when the new
			// value equals the old one.
			set { _ChannelType = value; _RecordItemChange(); }
		}

		public string Address
		{
			get { return _Address; }
			set { _Address = value; _RecordItemChange(); }
		}

		public string Detail
		{
			get { return _Detail; }
			set { _Detail = value; _RecordItemChange(); }
		}

		public string Domain
		{
			get { return _Domain; }
			set { _Domain = value; _RecordItemChange(); }
		}

		public string Host
		{
			get { return _Host; }
			set { _Host = value; _RecordItemChange(); }
		}

		public string Login
		{
			get { return _Login; }
			set { _Login = value; _RecordItemChange(); }
		}

		public string Password
		{
			get { return _Password; }
			set { _Password = value; _RecordItemChange(); }
		}
	}
}
