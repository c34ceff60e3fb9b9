/*
 * One step of an instruction: its position, a description, an external file string and an
 * acknowledged flag. Each setter stores its value and calls _RecordItemChange. The four fields are
 * serialized by name, and a failed read during deserialization is logged while the remaining
 * fields keep their defaults.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Instructions;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Instructions
{
	/// <summary>
	/// One step of an instruction.
	/// </summary>
	[Serializable]
	public class InstructionEntry : ConfigurationBase, IInstructionEntry
	{
		/// <summary>
		/// A plain int. Nothing here keeps positions unique or contiguous within an instruction.
		/// </summary>
		private int _Position;
		private string _Description = string.Empty;
		private string _ExternalFile = string.Empty;
		private bool _Acknowledged;

		public InstructionEntry()
		{
		}

		protected InstructionEntry(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				// The first read, so if it fails, all four fields keep their initial values.
				_Position = (int)FieldData.GetValue("_Position", typeof(int));
				_Description = (string)FieldData.GetValue("_Description", typeof(string));
				_ExternalFile = (string)FieldData.GetValue("_ExternalFile", typeof(string));
				_Acknowledged = (bool)FieldData.GetValue("_Acknowledged", typeof(bool));
			}
			catch (Exception Ex)
			{
				// The exception is logged as a warning and not rethrown.
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			// Keys must match those read in the constructor.
			FieldData.AddValue("_Position", _Position);
			FieldData.AddValue("_Description", _Description);
			FieldData.AddValue("_ExternalFile", _ExternalFile);
			FieldData.AddValue("_Acknowledged", _Acknowledged);
		}

		public int Position
		{
			get { return _Position; }
			set { _Position = value; _RecordItemChange(); }
		}

		public string Description
		{
			get { return _Description; }
			set { _Description = value; _RecordItemChange(); }
		}

		public string ExternalFile
		{
			get { return _ExternalFile; }
			set { _ExternalFile = value; _RecordItemChange(); }
		}

		public bool Acknowledged
		{
			get { return _Acknowledged; }
			// Each entry keeps its own flag. Setting it does not change the containing
			// instruction's Acknowledged value.
			set { _Acknowledged = value; _RecordItemChange(); }
		}
	}
}
