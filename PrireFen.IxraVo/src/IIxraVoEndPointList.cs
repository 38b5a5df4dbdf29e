/*
 * Steps through a list of end points; CALLER_CAN_CYCLE is 0, so it is the enum's default.
 */
namespace PrireFen.IxraVo
{
	public interface IIxraVoEndPointList
	{
		void ResetEndPointList();
		bool MoveToNextEndPoint(IxraVoCyclingStatusEnum status_);
	}
	
	public enum IxraVoCyclingStatusEnum
	{
		CALLER_CAN_CYCLE,
		CALLER_CANNOT_CYCLE
	}
}
