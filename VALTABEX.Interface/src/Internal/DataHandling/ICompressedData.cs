/*
 * Declares a compression on/off switch, a method name and a ratio.
 */
namespace VALTABEX.Interface.Internal.DataHandling
{
	public interface ICompressedData
	{
		bool UseCompression { get; set; }
		string CompressionMethod { get; set; }
		double CompressionRatio { get; set; }
	}
}
