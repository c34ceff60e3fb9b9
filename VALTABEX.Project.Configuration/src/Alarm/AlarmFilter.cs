/*
 * Holds one alarm-filter setting on top of ConfigurationBase: OPC tag strings, a tag name, a
 * description and a priority. GetObjectData writes the base data and then four named values, and
 * the internal constructor reads the same four names back. Only the OPCTags and Priority setters
 * call _RecordItemChange.
 */
using System;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Alarm;
using System.Runtime.Serialization;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Alarm
{
	/// <summary>
	/// 报警筛选组态类
	/// </summary>
	[Serializable()]
	public class AlarmFilter : ConfigurationBase, IAlarmFilter
	{
		string[] _OPCTags = new string[0];
		string _OPCTagName = string.Empty;
		string _OPCDescription = string.Empty;
		int _Priority = -1;

		/// <summary>
		/// 构造函数
		/// </summary>
		public AlarmFilter() : base() {}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="FieldData">序列化用出入参数。</param>
		/// <param name="Context">序列化其他入参，在BCON架构中将会直接传入null参数。</param>
		internal AlarmFilter(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// If a key is missing or has the wrong type, fields read before it keep their loaded
			// values, later ones keep their initializers, and construction still completes.
			try
			{
				_OPCTags = (string[])FieldData.GetValue("_OPCTags", typeof(string[]));
				_Priority = (int)FieldData.GetValue("_Priority", typeof(int));
				_OPCTagName = (string)FieldData.GetValue("_OPCTagName", typeof(string));
				_OPCDescription = (string)FieldData.GetValue("_OPCDescription", typeof(string));
			}
			catch (Exception e)
			{
				// The failure is logged as a warning and is not rethrown to the caller.
				DebugEngine.CreateLogEntry(String.Concat("Error while deserializing object of type ",
					GetType().FullName, ", .NET exception raised: ", e.Message),
					System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// 在序列化组态实例的时候被调用。
		/// </summary>
		/// <param name="FieldData">序列化用出入参数。</param>
		/// <param name="Context">序列化其他入参，在BCON架构中将会直接传入null</param>
		public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			// Each key must match the one the constructor reads, or that read fails and only a
			// warning is logged.
			FieldData.AddValue("_OPCTags", _OPCTags);
			FieldData.AddValue("_Priority", _Priority);
			FieldData.AddValue("_OPCTagName", _OPCTagName);
			FieldData.AddValue("_OPCDescription", _OPCDescription);
		}

		#region IAlarmFilter 成员
		/// <summary>
		/// OPC项目
		/// </summary>
		public string[] OPCTags
		{
			// Returns the stored array itself, so editing its elements bypasses the setter and
			// _RecordItemChange.
			get { return _OPCTags; }
			set { _OPCTags = value; _RecordItemChange(); }
		}

		/// <summary>
		/// OPC标签
		/// </summary>
		public string OPCTagName
		{
			get { return _OPCTagName; }
			set { _OPCTagName = value; }
		}

		/// <summary>
		/// OPC说明
		/// </summary>
		public string OPCDescription
		{
			get { return _OPCDescription; }
			set { _OPCDescription = value; }
		}

		/// <summary>
		/// 报警优先级
		/// </summary>
		public int Priority
		{
			get { return _Priority; }
			set { _Priority = value; _RecordItemChange(); }
		}
		#endregion
	}
}
