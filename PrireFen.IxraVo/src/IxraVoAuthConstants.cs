/*
 * Constants for a line-based text handshake. Each line is tag words split by spaces and ended by
 * TERMINATOR, and SEPARATOR holds both characters for tokenizing. USER_NAME is read once, when the
 * type initializes.
 */
using System;

namespace PrireFen.IxraVo {
  public class IxraVoAuthConstants
  {
    public static readonly string USER_NAME       = System.Environment.UserName;
    public static readonly string MATE_TAG        = "MATE";
    public static readonly string ACCEPT_TAG      = "ACCEPT";
    public static readonly string SELECT_TAG      = "SELECT";
    public static readonly string VERSION         = "1.0";
    public static readonly string CONTINUE_TAG    = "CONTINUE";
    public static readonly string FAILURE_TAG     = "FAILURE";
    public static readonly string SUCCESS_TAG     = "OK";
    public static readonly string ID_TAG          = "ID";
    public static readonly string AUTH_TAG        = "AUTH";
    public static readonly string AUTHLIST_TAG    = "AUTHLIST";
    public static readonly int    MAJOR_VERSION   = 1;
    public static readonly int    MINOR_VERSION   = 0;
    public static readonly char   TERMINATOR      = '\n';
    public static readonly char[] SEPARATOR = { ' ', TERMINATOR };

    /// <summary>
    /// Built from the tags above, this is "MATE OK\n".
    /// </summary>
    public static readonly string SUCCESS_MSG
      = MATE_TAG + " " + SUCCESS_TAG + TERMINATOR;

    /// <summary>
    /// Gives "Expecting MATE ", ending in a space so further text can follow.
    /// </summary>
    public static readonly string EXPECT_MATE_ERR
      = "Expecting " + MATE_TAG + " ";
  }
}
