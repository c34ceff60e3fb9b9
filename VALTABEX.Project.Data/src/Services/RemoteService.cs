using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using VALTABEX;
using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Services;
using VALTABEX.Project.Data;

namespace VALTABEX.Project.Data.Services
{
	/// <summary>
	/// Defines a remote service class capable of executing a procedure remotely.
	/// </summary>
	[Serializable()]
	public class RemoteService : DataBase, VALTABEX.Interface.Project.Data.Services.IRemoteService
	{
		private string _CallerLocation = string.Empty;
		private string _CallerID = string.Empty;
		private string _MethodName = string.Empty;
		private object[] _Parameters;
		private object _Result;

		#region constructors
		/// <summary>
		/// Initializes a new instance of the RemoteService class.
		/// </summary>
		public RemoteService()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the RemoteService class.
		/// </summary>
		internal RemoteService(SerializationInfo FieldData, StreamingContext Context)
			: base(FieldData, Context)
		{
			// If any GetValue call fails, the fields not yet read keep their initial values (empty
			// strings or null) and the failure is only logged as a warning, so this constructor
			// never throws.
			try
			{
				// Key names must match those written in GetObjectData exactly; renaming a key on
				// one side only makes previously stored data unreadable.
				_CallerLocation = (string) FieldData.GetValue("_CallerLocation", typeof(string));
				_CallerID = (string) FieldData.GetValue("_CallerID", typeof(string));
				_MethodName = (string) FieldData.GetValue("_MethodName", typeof(string));
				_Parameters = (object[]) FieldData.GetValue("_Parameters", typeof(object[]));
				_Result = FieldData.GetValue("_Result", typeof(object));
			}
			catch (Exception E)
			{ 
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName
					+ ", .NET exception raised: " + E.Message, EventLogEntryType.Warning);
			}
		}
		#endregion
		#region custom serialization
		/// <summary>
		/// Populates a SerializationInfo with the data needed to serialize the target object. Target object must be serializable.
		/// </summary>
		public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			// Base data is written first, matching the constructor, where the base reads its own
			// entries before this class reads its fields.
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_CallerLocation", _CallerLocation);
			FieldData.AddValue("_CallerID", _CallerID);
			FieldData.AddValue("_MethodName", _MethodName);
			// Parameters and Result are stored as object, so every element and the result must
			// themselves be serializable, or serializing the whole call fails.
			FieldData.AddValue("_Parameters", _Parameters);
			FieldData.AddValue("_Result", _Result);
        }
		#endregion

		#region IRemoteService members
		/// <summary>
		/// Gets or sets the network address of the calling process.
		/// </summary>
		public string CallerLocation
		{
			get { return _CallerLocation ; }
			set { _CallerLocation = value; }
		}
		/// <summary>
		/// Gets or sets the ID of the client calling the service.
		/// </summary>
		public string CallerID
		{
			get { return _CallerID ; }
			set { _CallerID = value; }
		}
		/// <summary>
		/// Gets or sets the name of the procedure to execute.
		/// </summary>
		public string MethodName
		{
			get { return _MethodName ; }
			set { _MethodName = value; }
		}
		/// <summary>
		/// Gets or sets the parameters of the procedure call.
		/// </summary>
		public object[] Parameters
		{
			get { return _Parameters ; }
			set { _Parameters = value; }
		}
		/// <summary>
		/// Gets or sets procedure result returned to the client.
		/// </summary>
		public object Result
		{
			get { return _Result; }
			set { _Result = value; }
		}

		#endregion
	}
}
