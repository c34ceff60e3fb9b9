/*
 * Numbers the alarm event columns from 0 to 12.
 */
namespace VALTABEX.Interface.Internal.DataHandling
{
	public enum AlarmEventColumn : int
	{
		aecActive						= 0,
		aecAlertingTime					= 1,
		aecCondition					= 2,
		aecDescription					= 3,
		aecSourceID						= 4,
		aecPriority						= 5,
		aecState						= 6,
		aecTriggerTime					= 7,
		aecUserID						= 8,
		aecModificationValue			= 9,
		aecAlarmVI						= 10,
		aecGroup						= 11,
		aecInstructions					= 12,

		/// <summary>
		/// aecMaxColumn repeats the last index, so a loop from 0 to aecMaxColumn inclusive visits
		/// 13 columns.
		/// </summary>
		aecMaxColumn					= 12
	}
}
