/*
 * Bit flags for which value types a data point uses; dutBool|dutDouble is 6.
 */
using System;


namespace VALTABEX.Interface.Project.Data.Live
{
	#region DataPointUseType

	[Flags]
	public enum DataPointUseType
	{
		dutNone = 0,
		dutAny = 1,
		dutBool = 2,
		dutDouble = 4,
		dutString = 8
	}
	
	#endregion
}
