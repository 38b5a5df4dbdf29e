using System;
using System.Runtime.Serialization;


namespace PrireFen.Tools.Exceptions {
  
  /**
   * Class <c>InfraException</c> extends <cref>ApplicationException</cref>, that means 
   * Runtime functional and technical exception. customize this class to add specific (run-time) functional or  technical errors.
   * This class is in the first level of functional Exception, because it is your idea to throw or nor to catch it to let upper 
   * exception level managing a possible <c>InfraException</c>.
   */
  [Serializable]
  public class InfraException : ApplicationException {


    /**
     * Default constructor.
     */
    public InfraException() :
      base() {
    } // default constructor.

    /**
     * Constructs the InfraException with a string reason.
     * @param reason_ a string for exception.
     */
    public InfraException(String reason_) :
      base(@reason_) {
    } // constructor().

    /**
     * Constructs the InfraException with a string reason.
     * @param reason_ a string for exception.
     * @param innerException_ the innerException which belongs to this functional Exception.
     */
    public InfraException(String reason_, Exception innerException_) :
      base(@reason_, innerException_) {
    } // constructor().

    /**
     * Constructs an <c>InfraException</c> with serialized data.
     * This signature is for allowing remote exceptions.
     * @param info_ the serializing information object.
     * @param context_ the streaming context.
     */
    public InfraException(SerializationInfo info_,  StreamingContext context_) :
      base(info_, context_) {
    }


  } // class InfraException
}
