/*
 * An IxraVoException subtype whose only constructor passes null for both the message and the inner
 * exception.
 */
namespace PrireFen.IxraVo
{
    public class IxraVoLoopAlreadyExistsException : IxraVoException
    {
        public IxraVoLoopAlreadyExistsException()
            : base(null, null)
        {

        }
    }
}
