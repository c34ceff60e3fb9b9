/*
 * Describes a timer channel: a time and a range, a value in three types, the weekdays it is
 * active, and which value types are used.
 */
using System;

namespace VALTABEX.Interface.Project.Configuration.Timer
{
	/// <summary>
	/// Bit flags: cutBool|cutDouble is 6, and None and cutNone are both 0.
	/// </summary>
	[Flags]
	public enum ChannelUseType
	{
		cutNone = 0,
		None = cutNone,
		cutAny = 1,
		cutBool = 2,
		cutDouble = 4,
		cutString = 8
	}

	public interface ITimerChannel : IConfigurationBase
	{
		DateTime Time { get; set; }
		ITimerRange Range { get; set; }
		double ValueDouble { get; set; }
		string ValueString { get; set; }
		bool ValueBool { get; set; }
		TimerWeekDays ActiveDays { get; set; }
		ChannelUseType ValueUse { get; set; }
		bool SyncValues { get; set; }
	}
}
