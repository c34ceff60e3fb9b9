/*
 * Describes one access rule as serializable configuration: the object or type it targets, a
 * descriptor array, read and write levels and a permission value. Every setter reports the new
 * value through _RecordItemChange, so a shadow copy made by ConfigurationBase can hand its edits
 * back to the original.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Access
{
	/// <summary>
	/// The access an operator has to one kind of configuration collection.
	/// </summary>
	[Serializable]
	public class AccessMapping : ConfigurationBase, IAccessMapping
	{
		private object _ExplicitObject;
		private Type _ObjectType;
		private string[] _ObjectDescriptor = new string[0];
		private int _AccessLevelRead;
		private int _AccessLevelWrite;
		/// <summary>
		/// A new mapping denies access until AccessPermission is set.
		/// </summary>
		private AccessPermissionType _AccessPermission = AccessPermissionType.aptDenyAny;

		public AccessMapping()
		{
		}

		/// <summary>
		/// Field initializers run before this body, so a missing key is logged as a warning. Fields
		/// read before it keep their stored values and the rest keep their defaults. For example,
		/// if _AccessLevelRead is missing, both levels stay 0 and the permission stays aptDenyAny.
		/// </summary>
		protected AccessMapping(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_ExplicitObject = FieldData.GetValue("_ExplicitObject", typeof(object));
				_ObjectType = (Type)FieldData.GetValue("_ObjectType", typeof(Type));
				_ObjectDescriptor = (string[])FieldData.GetValue("_ObjectDescriptor", typeof(string[]));
				_AccessLevelRead = (int)FieldData.GetValue("_AccessLevelRead", typeof(int));
				_AccessLevelWrite = (int)FieldData.GetValue("_AccessLevelWrite", typeof(int));
				_AccessPermission = (AccessPermissionType)FieldData.GetValue("_AccessPermission", typeof(AccessPermissionType));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// Calls the base first, so ConfigurationBase's keys go into the same SerializationInfo.
		/// The key names here must match the ones the constructor reads.
		/// </summary>
		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_ExplicitObject", _ExplicitObject);
			FieldData.AddValue("_ObjectType", _ObjectType);
			FieldData.AddValue("_ObjectDescriptor", _ObjectDescriptor);
			FieldData.AddValue("_AccessLevelRead", _AccessLevelRead);
			FieldData.AddValue("_AccessLevelWrite", _AccessLevelWrite);
			FieldData.AddValue("_AccessPermission", _AccessPermission);
		}

		public object ExplicitObject
		{
			get { return _ExplicitObject; }
			set { _ExplicitObject = value; _RecordItemChange(); }
		}

		public Type ObjectType
		{
			get { return _ObjectType; }
			set { _ObjectType = value; _RecordItemChange(); }
		}

		/// <summary>
		/// The getter returns the stored array itself, so changing its elements in place is not
		/// recorded; only assigning a new array goes through _RecordItemChange.
		/// </summary>
		public string[] ObjectDescriptor
		{
			get { return _ObjectDescriptor; }
			set { _ObjectDescriptor = value; _RecordItemChange(); }
		}

		public int AccessLevelRead
		{
			get { return _AccessLevelRead; }
			set { _AccessLevelRead = value; _RecordItemChange(); }
		}

		public int AccessLevelWrite
		{
			get { return _AccessLevelWrite; }
			set { _AccessLevelWrite = value; _RecordItemChange(); }
		}

		public AccessPermissionType AccessPermission
		{
			get { return _AccessPermission; }
			set { _AccessPermission = value; _RecordItemChange(); }
		}
	}
}
