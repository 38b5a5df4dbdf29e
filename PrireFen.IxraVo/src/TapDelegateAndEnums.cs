/*
 * The tap callback shape plus tap option and direction enums; DISABLED and SEND are 0 and so the
 * defaults.
 */
namespace PrireFen.IxraVo
{
	public delegate void IxraVoTapLayerDelegate(object sender_, IxraVoTapLayerEventArgs args_);

	public enum IxraVoTapLayerOptionEnum
	{
		DISABLED, ENABLED
	}

	public enum IxraVoTapTypeEnum
	{
		SEND, READ
	}
}
