/*
 * Connect event arguments that pass an ID and a state object to the base.
 */
namespace PrireFen.IxraVo
{
    public class IxraVoConnectEventArgs : IxraVoStateObjectEventArgs
    {
        public IxraVoConnectEventArgs(IxraVoID id_, object state_) : base(id_, state_)
        {
        }
    }
}
