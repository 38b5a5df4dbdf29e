/*
 * A single Execute method whose result is typed object, so callers must cast it.
 */
namespace PrireFen.IxraVo
{
	public interface IIxraVoExecute
	{
		object Execute();
	}
}
