/*
 * Five site states, numbered explicitly 0 to 4, plus alias names for some of them.
 */
namespace VALTABEX.Interface.Project.Configuration.Web
{
	#region SiteStateType

	public enum SiteStateType
	{
		sstUnknown = 0,
		sstHalted = 1,
		sstRunning = 2,
		sstClosing = 3,
		sstFailover = 4,
		/// <summary>
		/// Aliases reuse values: Active is 2, Erroneous is 4, and Offline and Published are both 1,
		/// so those two cannot be told apart once stored.
		/// </summary>
		Active = sstRunning, Offline = sstHalted, Published = sstHalted, Erroneous = sstFailover
	}

	#endregion
}
