/*
 * Groups an array of alarm conditions with alarm-wide options; the flags SuppressedByObject and
 * Delayed pair with SuppressionObject and DelaySeconds, which hold the object and delay those
 * flags refer to.
 */
using VALTABEX.Interface.Project.Configuration;
namespace VALTABEX.Interface.Project.Configuration.Data.Settings
{
	public interface IAlarmSetting : IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		IAlarmCondition[] AlarmConditions { get; set; }
		string AlarmVI { get; set; }
		bool AlarmManagement { get; set; }
		bool SuppressedByObject { get; set; }
		string SuppressionObject { get; set; }
		bool Delayed { get; set; }
		int DelaySeconds { get; set; }
		bool UseInstructions { get; set; }
	}
}
