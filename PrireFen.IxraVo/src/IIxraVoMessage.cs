/*
 * A message carries a settable transport context and has an Assign method that takes another
 * message of the same interface.
 */
namespace PrireFen.IxraVo
{
	//------------------------------------------------------------------------------------------------------
	// Interfaces begin
	//------------------------------------------------------------------------------------------------------
	public interface IIxraVoMessage
	{
		void Assign(IIxraVoMessage new_);

		IIxraVoTransportMessageContext MessageContext { get; set; }
	}
}
