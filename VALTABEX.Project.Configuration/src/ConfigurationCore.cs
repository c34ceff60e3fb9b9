/*
 * Gives every configuration object a string ID and writes it under "_ID", which derived types
 * extend through GetObjectData and the deserializing constructor.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration;

namespace VALTABEX.Project.Configuration
{
	/// <summary>
	/// Core of every configuration object: its identity and its serialization.
	/// </summary>
	[Serializable]
	public abstract class ConfigurationCore : IConfigurationCore
	{
		/// <summary>
		/// Each new object gets a fresh GUID; deserialization overwrites it with the stored one.
		/// </summary>
		protected string _ID = Guid.NewGuid().ToString();

		protected ConfigurationCore()
		{
		}

		protected ConfigurationCore(SerializationInfo FieldData, StreamingContext Context)
		{
			_ID = FieldData.GetString("_ID");
		}

		public string ID
		{
			get { return _ID; }
		}

		public virtual void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			FieldData.AddValue("_ID", _ID);
		}
	}
}
