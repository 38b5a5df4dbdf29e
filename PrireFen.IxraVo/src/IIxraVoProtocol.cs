/*
 * Splits a protocol into an inbound half that turns a buffer into a message and an outbound half
 * that prepares a message for sending; IIxraVoProtocol requires both.
 */
namespace PrireFen.IxraVo
{
	/// <summary>
	/// A protocol that both reads messages out of bytes and frames messages for sending.
	/// </summary>
	public interface IIxraVoProtocol : IIxraVoInboundProtocol, IIxraVoOutboundProtocol
	{
	}

	public interface IIxraVoInboundProtocol
	{
		bool ProcessBuffer(IxraVoBuffer buffer_, IIxraVoMessage message_, out int byteCount_);
		IIxraVoMessage ProcessBuffer(IxraVoBuffer buffer_, out int byteCount_);
		IIxraVoMessage GetNewMessage();	
	}

	public interface IIxraVoOutboundProtocol
	{
		IxraVoBuffer CreateBuffer(IIxraVoMessage message_);
		bool ContainsMultipleBuffers(IIxraVoMessage message_);
		/// <summary>
		/// These overloads give the same outputs as IIxraVoMessageFramer.PrepareForSend, but all as
		/// out parameters: one for a single content buffer, one for a list with its count and size
		/// hint.
		/// </summary>
		void PrepareForSend(IIxraVoMessage message_, out IxraVoBoundedBuffer content_, out IxraVoBoundedBuffer prefix_, out IxraVoBoundedBuffer suffix_);
		void PrepareForSend(IIxraVoMessage message_, 
			out IxraVoBoundedBuffer[] contentList_, out int numBuffers_, out int msgSizeHint_, 
			out IxraVoBoundedBuffer prefix_, out IxraVoBoundedBuffer suffix_);
	}
}
