/*
 * Holds one instruction: how it is acknowledged, its list of entries, the IDs of related data
 * points, an external file string and an acknowledged flag. The lists are exposed both directly
 * and as array copies. The array setters go through the list setters, so they also call
 * _RecordItemChange. Fields are serialized by name and read back in the same order, and a failed
 * read is logged.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using VALTABEX.Interface.Project.Configuration.Instructions;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Instructions
{
	/// <summary>
	/// The steps an operator follows for the related data points, and how they are acknowledged.
	/// </summary>
	[Serializable]
	public class Instruction : ConfigurationBase, IInstruction
	{
		private InstructionAcknowledgeType _AcknowledgeType = InstructionAcknowledgeType.iatNone;
		/// <summary>
		/// Both lists start empty. Deserialization replaces them with the stored lists.
		/// </summary>
		private List<IInstructionEntry> _Entries = new List<IInstructionEntry>();
		private List<string> _RelatedDataPoints = new List<string>();
		private string _ExternalFile = string.Empty;
		/// <summary>
		/// This flag is stored separately from the entries' own Acknowledged flags; nothing here
		/// derives one from the other.
		/// </summary>
		private bool _Acknowledged;

		public Instruction()
		{
		}

		protected Instruction(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_AcknowledgeType = (InstructionAcknowledgeType)FieldData.GetValue("_AcknowledgeType", typeof(InstructionAcknowledgeType));
				_Entries = (List<IInstructionEntry>)FieldData.GetValue("_Entries", typeof(List<IInstructionEntry>));
				_RelatedDataPoints = (List<string>)FieldData.GetValue("_RelatedDataPoints", typeof(List<string>));
				_ExternalFile = (string)FieldData.GetValue("_ExternalFile", typeof(string));
				_Acknowledged = (bool)FieldData.GetValue("_Acknowledged", typeof(bool));
			}
			catch (Exception Ex)
			{
				// The exception is logged and swallowed, so fields after the failed read keep
				// their initial values, including the empty lists.
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_AcknowledgeType", _AcknowledgeType);
			FieldData.AddValue("_Entries", _Entries);
			FieldData.AddValue("_RelatedDataPoints", _RelatedDataPoints);
			FieldData.AddValue("_ExternalFile", _ExternalFile);
			FieldData.AddValue("_Acknowledged", _Acknowledged);
		}

		public InstructionAcknowledgeType AcknowledgeType
		{
			get { return _AcknowledgeType; }
			set { _AcknowledgeType = value; _RecordItemChange(); }
		}

		public List<IInstructionEntry> Entries
		{
			get { return _Entries; }
			// The list is handed out by reference. Adding or removing items on it does not call
			// _RecordItemChange; only assigning a list does.
			set { _Entries = value; _RecordItemChange(); }
		}

		public List<string> RelatedDataPoints
		{
			get { return _RelatedDataPoints; }
			set { _RelatedDataPoints = value; _RecordItemChange(); }
		}

		public string ExternalFile
		{
			get { return _ExternalFile; }
			set { _ExternalFile = value; _RecordItemChange(); }
		}

		public bool Acknowledged
		{
			get { return _Acknowledged; }
			set { _Acknowledged = value; _RecordItemChange(); }
		}

		public IInstructionEntry[] EntriesArray
		{
			// ToArray returns a copy, so changes to the returned array do not reach _Entries. If
			// Entries was set to null, this throws.
			get { return _Entries.ToArray(); }
			// A new list is built from the array and assigned through Entries, which records the
			// change. A null array throws ArgumentNullException.
			set { Entries = value.ToList(); }
		}

		public string[] RelatedDataPointsArray
		{
			get { return _RelatedDataPoints.ToArray(); }
			// Works like EntriesArray: the getter returns a copy, and the setter builds a new list
			// and records the change through RelatedDataPoints.
			set { RelatedDataPoints = value.ToList(); }
		}
	}
}
