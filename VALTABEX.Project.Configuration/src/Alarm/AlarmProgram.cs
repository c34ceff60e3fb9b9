/*
 * Holds the alarm-program configuration on top of ConfigurationBase in seventeen fields: three
 * strings, one integer, one array of object strings and twelve flags, each starting as empty, zero
 * or false. GetObjectData writes the base data and then every field under its own name, and the
 * internal constructor reads the same names back in field order. Every setter stores the value and
 * then calls _RecordItemChange from the base.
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
	/// 报警程序过滤组态类
	/// </summary>
	[Serializable()]
	public class AlarmProgram : ConfigurationBase, IAlarmProgram
	{
		/// <summary>
		/// These defaults also apply when the deserializing constructor fails before reaching a
		/// field, because field initializers run before the base constructor call.
		/// </summary>
		string _AlarmFile = string.Empty;
		int _AlarmQuit = 0;
		bool _AutoQuit = false;
		bool _CheckReaction = false;
		bool _ConstantAlarm = false;
		bool _GeneralQuit = false;
		bool _LinePrinter = false;
		/// <summary>
		/// Empty array rather than null, so a new instance enumerates zero objects; a null assigned
		/// through Objects is stored as is.
		/// </summary>
		string[] _Objects = new string[0];
		bool _OpenAlarmFile = false;
		bool _PlaySound = false;
		bool _PrintAlarm = false;
		string _Printer = string.Empty;
		bool _QuitWithPassword = false;
		bool _ShowAlarm = false;
		bool _SiteJump = false;
		string _Sound = string.Empty;
		bool _Topmost = false;

		/// <summary>
		/// 构造函数
		/// </summary>
		public AlarmProgram() : base() {}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="FieldData">序列化用出入参数。</param>
		/// <param name="Context">序列化其他入参，在BCON架构中将会直接传入null参数。</param>
		internal AlarmProgram(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// Keys are read in the order of the field list; a missing or mistyped key stops the
			// sequence there, leaving every later field at its initializer while earlier ones keep
			// their loaded values.
			try
			{
				_AlarmFile = (string)FieldData.GetValue("_AlarmFile", typeof(string));
				_AlarmQuit = (int)FieldData.GetValue("_AlarmQuit", typeof(int));
				_AutoQuit = (bool)FieldData.GetValue("_AutoQuit", typeof(bool));
				_CheckReaction = (bool)FieldData.GetValue("_CheckReaction", typeof(bool));
				_ConstantAlarm = (bool)FieldData.GetValue("_ConstantAlarm", typeof(bool));
				_GeneralQuit = (bool)FieldData.GetValue("_GeneralQuit", typeof(bool));
				_LinePrinter = (bool)FieldData.GetValue("_LinePrinter", typeof(bool));
				// The cast expects a string array; stored data of another type makes GetValue
				// throw here and skips the remaining nine fields.
				_Objects = (string[])FieldData.GetValue("_Objects", typeof(string[]));
				_OpenAlarmFile = (bool)FieldData.GetValue("_OpenAlarmFile", typeof(bool));
				_PlaySound = (bool)FieldData.GetValue("_PlaySound", typeof(bool));
				_PrintAlarm = (bool)FieldData.GetValue("_PrintAlarm", typeof(bool));
				_Printer = (string)FieldData.GetValue("_Printer", typeof(string));
				_QuitWithPassword = (bool)FieldData.GetValue("_QuitWithPassword", typeof(bool));
				_ShowAlarm = (bool)FieldData.GetValue("_ShowAlarm", typeof(bool));
				_SiteJump = (bool)FieldData.GetValue("_SiteJump", typeof(bool));
				_Sound = (string)FieldData.GetValue("_Sound", typeof(string));
				_Topmost = (bool)FieldData.GetValue("_Topmost", typeof(bool));
			}
			catch (Exception e)
			{
				// The exception is only logged as a warning, so the caller gets an instance with
				// whatever was loaded before the failure.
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
			// The base writes its own values first; the keys below must not collide with names it
			// uses, since SerializationInfo.AddValue throws on a duplicate name.
			base.GetObjectData(FieldData, Context);
			// Each key here must equal the string the constructor reads; renaming one side alone
			// makes that field and every later one fall back to defaults on load.
			FieldData.AddValue("_AlarmFile", _AlarmFile);
			FieldData.AddValue("_AlarmQuit", _AlarmQuit);
			FieldData.AddValue("_AutoQuit", _AutoQuit);
			FieldData.AddValue("_CheckReaction", _CheckReaction);
			FieldData.AddValue("_ConstantAlarm", _ConstantAlarm);
			FieldData.AddValue("_GeneralQuit", _GeneralQuit);
			FieldData.AddValue("_LinePrinter", _LinePrinter);
			FieldData.AddValue("_Objects", _Objects);
			FieldData.AddValue("_OpenAlarmFile", _OpenAlarmFile);
			FieldData.AddValue("_PlaySound", _PlaySound);
			FieldData.AddValue("_PrintAlarm", _PrintAlarm);
			FieldData.AddValue("_Printer", _Printer);
			FieldData.AddValue("_QuitWithPassword", _QuitWithPassword);
			FieldData.AddValue("_ShowAlarm", _ShowAlarm);
			FieldData.AddValue("_SiteJump", _SiteJump);
			FieldData.AddValue("_Sound", _Sound);
			FieldData.AddValue("_Topmost", _Topmost);
		}

		#region IAlarmProgram 成员
		/// <summary>
		/// 报警文件
		/// </summary>
		public string AlarmFile
		{
			get { return _AlarmFile; }
			// Like every setter in this class, records a change even when the new value equals the
			// old one.
			set { _AlarmFile = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 报警确认方式
		/// </summary>
		public int AlarmQuit
		{
			get { return _AlarmQuit; }
			set { _AlarmQuit = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 自动消失
		/// </summary>
		public bool AutoQuit
		{
			get { return _AutoQuit; }
			set { _AutoQuit = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 检查系统应答
		/// </summary>
		public bool CheckReaction
		{
			get { return _CheckReaction; }
			set { _CheckReaction = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 持续报警
		/// </summary>
		public bool ConstantAlarm
		{
			get { return _ConstantAlarm; }
			set { _ConstantAlarm = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 全局确认
		/// </summary>
		public bool GeneralQuit
		{
			get { return _GeneralQuit; }
			set { _GeneralQuit = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 打印机列表打印
		/// </summary>
		public bool LinePrinter
		{
			get { return _LinePrinter; }
			set { _LinePrinter = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 报警画面
		/// </summary>
		public string[] Objects
		{
			// The getter hands out the stored array, so element edits from outside are not
			// recorded; assign a new array to trigger _RecordItemChange.
			get { return _Objects; }
			set { _Objects = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 报警文件打开
		/// </summary>
		public bool OpenAlarmFile
		{
			get { return _OpenAlarmFile; }
			set { _OpenAlarmFile = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 声音报警
		/// </summary>
		public bool PlaySound
		{
			get { return _PlaySound; }
			set { _PlaySound = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 报警打印
		/// </summary>
		public bool PrintAlarm
		{
			get { return _PrintAlarm; }
			set { _PrintAlarm = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 打印机名称
		/// </summary>
		public string Printer
		{
			get { return _Printer; }
			set { _Printer = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 密码确认报警
		/// </summary>
		public bool QuitWithPassword
		{
			get { return _QuitWithPassword; }
			set { _QuitWithPassword = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 显示报警窗口
		/// </summary>
		public bool ShowAlarm
		{
			get { return _ShowAlarm; }
			set { _ShowAlarm = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 位置跳转和窗口打开
		/// </summary>
		public bool SiteJump
		{
			get { return _SiteJump; }
			set { _SiteJump = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 打开声音文件
		/// </summary>
		public string Sound
		{
			get { return _Sound; }
			set { _Sound = value; _RecordItemChange(); }
		}

		/// <summary>
		/// 总在最前
		/// </summary>
		public bool Topmost
		{
			get { return _Topmost; }
			// Last field in both the write and read sequences; a new field must be added to both
			// lists with the same key to survive a save and load.
			set { _Topmost = value; _RecordItemChange(); }
		}
		#endregion
	}
}
