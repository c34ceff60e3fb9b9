/*
 * Groups access mappings with an integer timeout, a flag that switches the timeout on and an
 * index, as serializable configuration whose setters record every change for shadow copies.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Access
{
	/// <summary>
	/// A set of access mappings that operators are given together.
	/// </summary>
	[Serializable]
	public class AccessProfile : ConfigurationBase, IAccessProfile
	{
		private IAccessMapping[] _AccessMappings = new IAccessMapping[0];
		private int _Timeout;
		private bool _TimeoutActive;
		private int _LegacyIndex;

		public AccessProfile()
		{
		}

		/// <summary>
		/// A missing key is logged as a warning instead of thrown, and the fields after it keep
		/// their initial values. For example, if _Timeout is missing, the mappings are restored,
		/// _Timeout and _LegacyIndex stay 0, and _TimeoutActive stays false.
		/// </summary>
		protected AccessProfile(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_AccessMappings = (IAccessMapping[])FieldData.GetValue("_AccessMappings", typeof(IAccessMapping[]));
				_Timeout = (int)FieldData.GetValue("_Timeout", typeof(int));
				_TimeoutActive = (bool)FieldData.GetValue("_TimeoutActive", typeof(bool));
				_LegacyIndex = (int)FieldData.GetValue("_LegacyIndex", typeof(int));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// Writes the base keys first, then this class's four keys under the names the constructor
		/// reads.
		/// </summary>
		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_AccessMappings", _AccessMappings);
			FieldData.AddValue("_Timeout", _Timeout);
			FieldData.AddValue("_TimeoutActive", _TimeoutActive);
			FieldData.AddValue("_LegacyIndex", _LegacyIndex);
		}

		/// <summary>
		/// The stored array is returned as is; only assigning a new array is recorded as a change.
		/// </summary>
		public IAccessMapping[] AccessMappings
		{
			get { return _AccessMappings; }
			set { _AccessMappings = value; _RecordItemChange(); }
		}

		public int Timeout
		{
			get { return _Timeout; }
			set { _Timeout = value; _RecordItemChange(); }
		}

		public bool TimeoutActive
		{
			get { return _TimeoutActive; }
			set { _TimeoutActive = value; _RecordItemChange(); }
		}

		public int LegacyIndex
		{
			get { return _LegacyIndex; }
			set { _LegacyIndex = value; _RecordItemChange(); }
		}
	}
}
