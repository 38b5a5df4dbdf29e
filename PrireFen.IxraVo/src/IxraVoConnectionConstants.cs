/*
 * Shared limits for retrying and disconnecting, with the retry time in milliseconds and -1 marking
 * no limit.
 */
namespace PrireFen.IxraVo
{
    public sealed class IxraVoConnectionConstants {

        // -1 means infinite
        public static readonly int INFINITE_RETRIES = -1;

        // 100 default
        public static readonly int DEFAULT_MAX_DISCONNECTS = 100;

        // 30 seconds by default
        public static readonly long DEFAULT_MAX_RETRY_TIME = 30 * 1000;

        public static readonly int INFINITE_DISCONNECTS = -1;
        
    }
}
