/*
 * Marker interface grouping data handling parts under IInternalCore; declares no members.
 */
namespace VALTABEX.Interface.Internal.DataHandling
{
	public interface IDataHandlingCore : IInternalCore
	{
	}
}
