/*
 * The three ref ints are read and written by the call, so each call can both see and update the
 * caller's variables.
 */
namespace PrireFen.IxraVo
{
	public interface IIxraVoMessageFrameInspector
	{
		bool IsComplete(byte[] chunk_, int start_, int length_, ref int contentStart_, ref int msgCurrLength_, ref int msgLengthHint_);
	}
}
