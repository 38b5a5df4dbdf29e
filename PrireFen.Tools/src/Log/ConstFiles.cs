/*
 * Holds the string keys naming log targets; the log thread writes its own status and errors under
 * SystemLog.
 */
namespace PrireFen.Tools.Log
{
    /// <summary> Summary description for ConstFiles. </summary>
    public class ConstFiles
    {
        #region Variables

        public const string SystemLog				= "__SYSTEMLOG__";
        public const string TransactionLog			= "__TRANSACTIONLOG__";
        public const string SchemaLog				= "SchemaFile";

        #endregion
    }
}
