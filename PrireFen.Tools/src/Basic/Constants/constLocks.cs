/*
 * Names used as lock objects; HashtableFactory.Instance locks on Factory.
 */
namespace PrireFen.Tools.Basic.Constants
{
	public class constLocks
	{
		public const string Factory = "FactoryLock";
		public const string ComponentSystem = "ComponentSystemLock";
	}
}
