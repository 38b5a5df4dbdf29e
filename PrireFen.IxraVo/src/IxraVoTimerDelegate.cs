/*
 * The timer callback shape, taking the timer as an untyped object plus its event args.
 */
namespace PrireFen.IxraVo
{
	public delegate void IxraVoTimerDelegate(object timer_, IxraVoTimerEventArgs args_);
}
