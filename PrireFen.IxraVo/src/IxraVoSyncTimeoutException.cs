/*
 * Exception with no parameters that passes an empty message to IxraVoException.
 */
namespace PrireFen.IxraVo {
  public class IxraVoSyncTimeoutException : IxraVoException {

    public IxraVoSyncTimeoutException() : base("") { }

  }
}
