using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Data;

namespace VALTABEX.Project.Data
{
	/// <summary>
	/// Core of every data object: the data root, its collections and their items. Carries the
	/// identity and writes it when serialized.
	/// </summary>
	[Serializable]
	public class DataCore : IDataCore
	{
		/// <summary>
		/// Every new object gets an ID of its own.
		/// </summary>
		protected string _ID = Guid.NewGuid().ToString();

		public DataCore()
		{
		}

		protected DataCore(SerializationInfo FieldData, StreamingContext Context)
		{
			_ID = FieldData.GetString("_ID");
		}

		public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			FieldData.AddValue("_ID", _ID);
		}

		public string ID
		{
			get { return _ID; }
		}
	}
}
