/*
 * Three handling modes for exception dates, numbered explicitly 0 to 2 so stored values stay
 * fixed.
 */
namespace VALTABEX.Interface.Project.Configuration.Timer
{
	#region ExceptionDatesType

	public enum ExceptionDatesType
	{

		edtIgnore = 0,
		edtExclusiveAction = 1,
		edtActionPrevention = 2

	}

	#endregion
}
