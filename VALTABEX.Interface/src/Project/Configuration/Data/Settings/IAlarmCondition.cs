/*
 * Describes one alarm rule: event type and priority, a logic and comparison mode against a numeric
 * comparison value, alarm text, and the week days on which it is active or inactive plus an array
 * of exception dates.
 */
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Timer;
using System;
namespace VALTABEX.Interface.Project.Configuration.Data.Settings
{
	public interface IAlarmCondition : IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		ConditionEventType EventType { get; set; }
		int Priority { get; set; }
		ConditionAlarmLogic AlarmLogic { get; set; }
		ConditionComparisonMode ComparisonMode { get; set; }
		double ComparisonValue { get; set; }
		string AlarmText { get; set; }
		TimerWeekDays ActiveWeekDays { get; set; }
		TimerWeekDays InactiveWeekDays { get; set; }
		DateTime[] ExceptionDates { get; set; }
	}
}
