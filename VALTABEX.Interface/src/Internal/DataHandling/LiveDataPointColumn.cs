/*
 * Numbers the two live data point columns: OPC tag 0 and formula 1; dpcMaxColumn is 1.
 */
namespace VALTABEX.Interface.Internal.DataHandling
{
	public enum LiveDataPointColumn : int
	{
		dpcOPCTag				= 0,
		dpcFormula				= 1,

		dpcMaxColumn			= 1
	}
}
