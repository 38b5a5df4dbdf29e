/*
 * Declares an exception type whose constructor passes null for both base-class arguments.
 */
namespace PrireFen.IxraVo {
    public class IxraVoLoopWrongThreadException : IxraVoException {
        public IxraVoLoopWrongThreadException()
            : base(null, null) {
        }
    } // class IxraVoLoopWrongThreadException
} // ns
