/*
 * Marks a message's place in a split sequence: none, start, continue or end.
 */
namespace VALTABEX.Interface.Internal.Communication
{
	public enum MessageMultipartState : int
	{
		mmsNoMultipart			= 0,
		mmsSequenceStart		= 1,
		mmsSequenceContinue		= 2,
		mmsSequenceEnd			= 3
	}
}
