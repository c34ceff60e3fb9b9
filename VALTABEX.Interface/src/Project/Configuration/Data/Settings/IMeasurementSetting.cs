/*
 * Describes a measurement: location, medium, use and history rate, plus three alarm conditions for
 * weekdays, weekends and exception dates, each paired with a data point ID string for the same
 * kind of day.
 */
using VALTABEX.Interface.Project.Configuration;
namespace VALTABEX.Interface.Project.Configuration.Data.Settings
{
	public interface IMeasurementSetting : IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		string Location { get; set; }
		string Medium { get; set; }
		MeasurmentUse Use { get; set; }
		MeasurementHistoryRate HistoryRate { get; set; }
		IAlarmCondition WeekdayCondition { get; set; }
		IAlarmCondition WeekendCondition { get; set; }
		IAlarmCondition ExceptionDateCondition { get; set; }
		string WeekdayDataPointID { get; set; }
		string WeekendDataPointID { get; set; }
		string ExceptionDateDataPointID { get; set; }
	}
}
