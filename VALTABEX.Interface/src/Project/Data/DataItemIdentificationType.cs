/*
 * Five item identification modes numbered 0 to 4; ditGUID is 0 and so is the default.
 */
namespace VALTABEX.Interface.Project.Data
{
	#region DataItemIdentificationType

	public enum DataItemIdentificationType
	{
		ditGUID = 0,
		ditOPCTag = 1,
		ditOPCTagHash = 2,
		ditServerAddressedOPCTag = 3,
		ditServerAddressedOPCTagHash = 4
	}
	
	#endregion
}
