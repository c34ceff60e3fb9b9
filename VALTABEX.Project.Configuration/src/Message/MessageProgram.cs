/*
 * Holds a message program's own channels, the profile IDs it refers to and the object names it
 * covers. All three are serialized under field-name keys, and each setter calls _RecordItemChange
 * after storing the array.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Message;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Message
{
	/// <summary>
	/// A message program: messages about its objects go to its profiles and channels.
	/// </summary>
	[Serializable]
	public class MessageProgram : ConfigurationBase, IMessageProgram
	{
		/// <summary>
		/// All three arrays start empty, not null, so a new program has no channels, profiles or
		/// objects.
		/// </summary>
		private IMessageChannel[] _Channels = new IMessageChannel[0];
		private string[] _Profiles = new string[0];
		private string[] _Objects = new string[0];

		public MessageProgram()
		{
		}

		protected MessageProgram(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// Read order is channels, profiles, objects. A failure at one read logs a warning and
			// leaves that array and the later ones empty; for example, a missing "_Profiles" keeps
			// the channels but leaves profiles and objects empty.
			try
			{
				_Channels = (IMessageChannel[])FieldData.GetValue("_Channels", typeof(IMessageChannel[]));
				_Profiles = (string[])FieldData.GetValue("_Profiles", typeof(string[]));
				_Objects = (string[])FieldData.GetValue("_Objects", typeof(string[]));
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
			FieldData.AddValue("_Profiles", _Profiles);
			FieldData.AddValue("_Objects", _Objects);
		}

		public IMessageChannel[] Channels
		{
			get { return _Channels; }
			set { _Channels = value; _RecordItemChange(); }
		}

		public string[] Profiles
		{
			get { return _Profiles; }
			// Profiles holds ID strings, not profile objects, and the array is stored by
			// reference, so changing its elements later does not call _RecordItemChange.
			set { _Profiles = value; _RecordItemChange(); }
		}

		public string[] Objects
		{
			get { return _Objects; }
			set { _Objects = value; _RecordItemChange(); }
		}
	}
}
