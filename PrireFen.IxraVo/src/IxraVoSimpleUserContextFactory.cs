/*
 * Hands out a new plain object as each user context.
 */
namespace PrireFen.IxraVo {

  public class IxraVoSimpleUserContextFactory : IIxraVoUserContextFactory  {

    public object Create() {

      return new object();

    }

  }
	
}
