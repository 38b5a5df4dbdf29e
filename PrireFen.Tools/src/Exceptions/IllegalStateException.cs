using System;

namespace PrireFen.Tools.Exceptions {

  /**
   * Class <c>IllegalStateException</c> extends a C# <c>ApplicationException</c>. <br>
   * It represents a technical error in application situation,
   * that occurs when the application is not in a suitable state or context to make the current call to the system.
   */
  public class IllegalStateException : ApplicationException {

    /**
     * A constructor with a message and a root cause.
     * @param message_    the message that describes the context of 
     *        this exception.
     * @param rootCause_  the root cause.
     */
    public IllegalStateException(String message_, Exception rootCause_) : base(message_, rootCause_) {
    } // constructor().

    /**
     * A constructor with a message.
     * @param message_    the message that describes the context of 
     *        this exception.
     */
    public IllegalStateException(String message_) : base(message_) {
    } // constructor().

    /**
     * Default constructor.
     */
    public IllegalStateException() {
    } // constructor().

  } // class IllegalStateException
}
