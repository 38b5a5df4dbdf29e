namespace PrireFen.IxraVo
{
	/// <summary>
	/// Event arguments that carry only an IxraVoID tag, which is passed to the base.
	/// </summary>
	public class IxraVoTimerEventArgs : IxraVoEventArgs
	{
		public IxraVoTimerEventArgs(IxraVoID tag_) : base(tag_)
		{
		}
	}
}
