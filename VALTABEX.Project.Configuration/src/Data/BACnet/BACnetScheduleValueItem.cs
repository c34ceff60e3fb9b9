/*
 * Holds one entry of a schedule's value table: a BACnet data type, a text and a value of any type.
 * It derives from ConfigurationBase rather than from a data point, so it creates no live point. It
 * serializes its three fields after the base data.
 */
using System;
using System.Diagnostics;

namespace VALTABEX.Project.Configuration.Data.BACnet
{
	[Serializable]
	public class BACnetScheduleValueItem : ConfigurationBase, VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetScheduleValueItem, System.Runtime.Serialization.ISerializable
	{
		public BACnetScheduleValueItem()
		{}
		
		/// <summary>
		/// On a read failure a warning is logged and later fields keep their defaults, so _Text
		/// stays empty and _Value null when _DataType cannot be read.
		/// </summary>
		internal BACnetScheduleValueItem(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_DataType = (VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetApplicationTagNumber)(FieldData.GetValue("_DataType", typeof(VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetApplicationTagNumber)));
				_Text = (string)(FieldData.GetValue("_Text", typeof(string)));
				_Value = FieldData.GetValue("_Value", typeof(object));
			}
			catch (Exception e)
			{
				VALTABEX.Interface.Static.DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
			}
		}
		
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_DataType", _DataType);
			FieldData.AddValue("_Text", _Text);
			FieldData.AddValue("_Value", _Value);
		}
		
		private VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetApplicationTagNumber _DataType;
		public VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetApplicationTagNumber DataType
		{
			get { return (_DataType); }
			set { _DataType = value; _RecordItemChange("DataType", value); }
		}
		
		private string _Text = string.Empty;
		public string Text
		{
			get { return (_Text); }
			set { _Text = value; _RecordItemChange("Text", value); }
		}
		
		/// <summary>
		/// Typed as object and not checked against DataType. The setter accepts any value and
		/// serialization writes it as is, so its runtime type must be one the formatter can handle.
		/// </summary>
		private object _Value;
		public object Value
		{
			get { return(_Value); }
			set { _Value = value; _RecordItemChange("Value", value);  }
		} 
	}
}
