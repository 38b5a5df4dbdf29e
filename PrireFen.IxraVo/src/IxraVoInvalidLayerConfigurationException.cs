/*
 * Exception for an invalid layer configuration. Both constructors pass straight to
 * System.Exception.
 */
namespace PrireFen.IxraVo {

  public class			IxraVoInvalidLayerConfigurationException : System.Exception {

    #region Construction

      public          IxraVoInvalidLayerConfigurationException() : base() {
      
      }

      public          IxraVoInvalidLayerConfigurationException( string message_) 
                          : base(message_) {
     
      }

    #endregion

	}
}
