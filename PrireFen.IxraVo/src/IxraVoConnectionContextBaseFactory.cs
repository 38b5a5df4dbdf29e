/*
 * Declares an empty public class whose only member is a parameterless constructor that does
 * nothing, so it holds no state.
 */
namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoConnectionContextBaseFactory.
	/// </summary>
    #region class : IxraVoConnectionContextBaseFactory
	public class IxraVoConnectionContextBaseFactory
	{
        #region Constructor
        public IxraVoConnectionContextBaseFactory()
        {

        }
        #endregion
	}
    #endregion
}
