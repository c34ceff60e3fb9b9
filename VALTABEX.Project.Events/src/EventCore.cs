using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Events;

namespace VALTABEX.Project.Events
{
	/// <summary>
	/// Core of every events object: the events root, its collections, their items and edit states.
	/// Carries the identity and writes it when serialized.
	/// </summary>
	[Serializable()]
	public class EventCore : IEventCore
	{
		/// <summary>
		/// Every new object gets an ID of its own.
		/// </summary>
		protected string _ID = Guid.NewGuid().ToString();

		/// <summary>
		/// Constructor
		/// </summary>
		public EventCore()
		{
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		internal EventCore(SerializationInfo FieldData, StreamingContext Context)
		{
			this._ID = FieldData.GetString("_ID");
		}

		/// <summary>
		/// Serialization method
		/// </summary>
		public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			FieldData.AddValue("_ID", this._ID);
		}

		/// <summary>
		/// Returns the unique ID of the object
		/// </summary>
		public string ID
		{
			get
			{
				return this._ID;
			}
		}
	}
}
