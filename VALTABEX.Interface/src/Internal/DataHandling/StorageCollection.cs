using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace VALTABEX.Interface.Internal.DataHandling
{
	/// <summary>
	/// Free-form values kept with a project, configuration item or event under keys of the
	/// caller's choice.
	/// </summary>
	[Serializable]
	public class StorageCollection : Dictionary<string, object>, IStorageCollection
	{
		public StorageCollection()
		{
		}

		protected StorageCollection(SerializationInfo FieldData, StreamingContext Context)
			: base(FieldData, Context)
		{
		}

		public string[] KeysArray
		{
			get { return Keys.ToArray(); }
		}

		public object[] ValuesArray
		{
			get { return Values.ToArray(); }
		}

		public object Get(string Key)
		{
			return Get(Key, null);
		}

		public object Get(string Key, object DefaultValue)
		{
			object Value;
			return TryGetValue(Key, out Value) ? Value : DefaultValue;
		}

		/// <summary>
		/// Returns DefaultValue when the key is missing or its value is not a T.
		/// </summary>
		public T GetTyped<T>(string Key, T DefaultValue)
		{
			object Value = Get(Key);
			return Value is T ? (T)Value : DefaultValue;
		}

		public bool Set(string Key, object Value)
		{
			this[Key] = Value;
			return true;
		}
	}
}
