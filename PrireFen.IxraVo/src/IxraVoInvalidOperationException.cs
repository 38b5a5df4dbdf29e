/*
 * Declares an IxraVoException subclass that adds no state and forwards an ID and message to its
 * base constructor.
 */
namespace PrireFen.IxraVo {
public class IxraVoInvalidOperationException : IxraVoException {
	public IxraVoInvalidOperationException(IxraVoID id_, string message_) : base(id_, message_) {
		//EMPTY
	}
}
}
