/*
 * Base data item that adds an active flag, a name, an execution type and a server location on top
 * of DataCore. These are carried through custom serialization under field-name keys. Unlike the
 * configuration items, its setters only store the value and record no change.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Data
{
	/// <summary>
	/// Base of the data items: active flag, name, execution type and server location.
	/// </summary>
	[Serializable]
	public class DataBase : DataCore, IDataBase
	{
		/// <summary>
		/// New items start active, with detAny and empty strings.
		/// </summary>
		protected bool _Active = true;
		protected string _Name = string.Empty;
		protected DataExecutionType _ExecutionType = DataExecutionType.detAny;
		protected string _ServerLocation = string.Empty;

		public DataBase()
		{
		}

		protected DataBase(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				// GetBoolean and GetString need the key to exist. A missing key throws, is logged
				// as a warning, and leaves that field and the later ones at their initial values.
				_Active = FieldData.GetBoolean("_Active");
				_Name = FieldData.GetString("_Name");
				_ExecutionType = (DataExecutionType)FieldData.GetValue("_ExecutionType", typeof(DataExecutionType));
				_ServerLocation = FieldData.GetString("_ServerLocation");
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// Declared with new, so it hides DataCore's GetObjectData rather than overriding it. Base
		/// fields are written first, then these four keys, matching the reads above.
		/// </summary>
		public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_Active", _Active);
			FieldData.AddValue("_Name", _Name);
			FieldData.AddValue("_ExecutionType", _ExecutionType);
			FieldData.AddValue("_ServerLocation", _ServerLocation);
		}

		public bool Active
		{
			get { return _Active; }
			set { _Active = value; }
		}

		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		public DataExecutionType ExecutionType
		{
			get { return _ExecutionType; }
			set { _ExecutionType = value; }
		}

		public string ServerLocation
		{
			get { return _ServerLocation; }
			set { _ServerLocation = value; }
		}
	}
}
