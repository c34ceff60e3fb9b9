using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration
{
	/// <summary>
	/// Base of every configuration item: name, active flag, edit lock, storage, and the record of
	/// changed properties that a shadow copy hands back to its original.
	/// </summary>
	[Serializable]
	public abstract class ConfigurationBase : ConfigurationCore, IConfigurationBase
	{
		protected string _Name = string.Empty;
		protected bool _Active = true;
		protected IConfigurationEditState _EditState = new ConfigurationEditState();
		protected int _Usage;
		protected IStorageCollection _Storage = new StorageCollection();
		protected long _DatabaseID;
		protected bool _Deleted;
		protected bool _IsShadowCopy;
		protected Dictionary<string, object> _Changes = new Dictionary<string, object>();
		[NonSerialized]
		protected Exception _LastException;

		protected ConfigurationBase()
		{
		}

		protected ConfigurationBase(SerializationInfo FieldData, StreamingContext Context)
			: base(FieldData, Context)
		{
			try
			{
				_Name = FieldData.GetString("_Name");
				_Active = FieldData.GetBoolean("_Active");
				_EditState = (IConfigurationEditState)FieldData.GetValue("_EditState", typeof(IConfigurationEditState));
				_Usage = FieldData.GetInt32("_Usage");
				_Storage = (IStorageCollection)FieldData.GetValue("_Storage", typeof(IStorageCollection));
				_DatabaseID = FieldData.GetInt64("_DatabaseID");
				_Deleted = FieldData.GetBoolean("_Deleted");
				_IsShadowCopy = FieldData.GetBoolean("_IsShadowCopy");
				_Changes = (Dictionary<string, object>)FieldData.GetValue("_Changes", typeof(Dictionary<string, object>));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_Name", _Name);
			FieldData.AddValue("_Active", _Active);
			FieldData.AddValue("_EditState", _EditState);
			FieldData.AddValue("_Usage", _Usage);
			FieldData.AddValue("_Storage", _Storage);
			FieldData.AddValue("_DatabaseID", _DatabaseID);
			FieldData.AddValue("_Deleted", _Deleted);
			FieldData.AddValue("_IsShadowCopy", _IsShadowCopy);
			FieldData.AddValue("_Changes", _Changes);
		}

		/// <summary>
		/// Notes the new value of a changed property, so that a shadow copy reports it.
		/// </summary>
		protected void _RecordItemChange(string PropertyName, object Value)
		{
			_Changes[PropertyName] = Value;
		}

		/// <summary>
		/// Notes the new value of the calling property.
		/// </summary>
		protected void _RecordItemChange([CallerMemberName] string PropertyName = null)
		{
			if (PropertyName != null) _Changes[PropertyName] = GetType().GetProperty(PropertyName).GetValue(this, null);
		}

		public string Name
		{
			get { return _Name; }
			set { _Name = value; _RecordItemChange(); }
		}

		public bool Active
		{
			get { return _Active; }
			set { _Active = value; _RecordItemChange(); }
		}

		public IConfigurationEditState EditState
		{
			get { return _EditState; }
			set { _EditState = value; }
		}

		public Exception LastException
		{
			get { return _LastException; }
		}

		public int Usage
		{
			get { return _Usage; }
			set { _Usage = value; _RecordItemChange(); }
		}

		public IStorageCollection Storage
		{
			get { return _Storage; }
		}

		public long DatabaseID
		{
			get { return _DatabaseID; }
			set { _DatabaseID = value; _RecordItemChange(); }
		}

		public bool Deleted
		{
			get { return _Deleted; }
			set { _Deleted = value; _RecordItemChange(); }
		}

		#region IShadowCopySupport

		public bool IsShadowCopy
		{
			get { return _IsShadowCopy; }
			set { _IsShadowCopy = value; }
		}

		/// <summary>
		/// Returns a serialized copy of this item that records its own changes from now on.
		/// </summary>
		public T CreateShadowCopy<T>() where T : IShadowCopySupport
		{
			using (MemoryStream Stream = new MemoryStream())
			{
				BinaryFormatter Formatter = new BinaryFormatter();
				Formatter.Serialize(Stream, this);
				Stream.Position = 0;
				T ShadowCopy = (T)Formatter.Deserialize(Stream);
				ShadowCopy.IsShadowCopy = true;
				ShadowCopy.ResetChangeGuard();
				return ShadowCopy;
			}
		}

		/// <summary>
		/// Takes over the properties changed on the shadow copy of this item; false when the copy
		/// belongs to another item or a property cannot be set.
		/// </summary>
		public bool UpdateFromShadowCopy<T>(T ShadowCopy) where T : IShadowCopySupport
		{
			if (ShadowCopy == null || ShadowCopy.ID != _ID) return false;
			try
			{
				foreach (KeyValuePair<string, object> Change in ShadowCopy.GetChanges())
					GetType().GetProperty(Change.Key).SetValue(this, Change.Value, null);
				return true;
			}
			catch (Exception Ex)
			{
				_LastException = Ex;
				return false;
			}
		}

		/// <summary>
		/// The changed properties with their new values.
		/// </summary>
		public IDictionary<string, object> GetChanges()
		{
			return new Dictionary<string, object>(_Changes);
		}

		public void ResetChangeGuard()
		{
			_Changes.Clear();
		}

		#endregion
	}
}
