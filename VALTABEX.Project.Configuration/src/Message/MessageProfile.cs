/*
 * Keeps the ordered channel list of one profile and serializes it under "_Channels"; setting
 * Channels records a change through _RecordItemChange.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Message;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Message
{
	/// <summary>
	/// A message profile: the channels that a message to it is sent through.
	/// </summary>
	[Serializable]
	public class MessageProfile : ConfigurationBase, IMessageProfile
	{
		/// <summary>
		/// An empty array, not null, until channels are set or read from a stream.
		/// </summary>
		private IMessageChannel[] _Channels = new IMessageChannel[0];

		public MessageProfile()
		{
		}

		protected MessageProfile(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				// If the key is missing or the cast fails, a warning is logged and the empty array
				// stays.
				_Channels = (IMessageChannel[])FieldData.GetValue("_Channels", typeof(IMessageChannel[]));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_Channels", _Channels);
		}

		public IMessageChannel[] Channels
		{
			get { return _Channels; }
			// The array reference is stored as given, so assigning null leaves Channels null.
			set { _Channels = value; _RecordItemChange(); }
		}
	}
}
