namespace PrireFen.IxraVo
{
    public class IxraVoLoopAlreadyExistsException : IxraVoException
    {
        /// <summary>
        /// Both nulls are cast so the call binds to the (IxraVoID, string) base constructor.
        /// </summary>
        public IxraVoLoopAlreadyExistsException()
            : base((IxraVoID)null, (string)null)
        {

        }
    }
}
