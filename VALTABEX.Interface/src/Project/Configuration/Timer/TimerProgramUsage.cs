namespace VALTABEX.Interface.Project.Configuration.Timer
{
	/// <summary>
	/// What a timer program is used for, as kept in its Usage.
	/// </summary>
	public static class TimerProgramUsage
	{
		/// <summary>
		/// The program switches a line (a data point) by its channels.
		/// </summary>
		public const int TimerOperatedLine = 1;
	}
}
