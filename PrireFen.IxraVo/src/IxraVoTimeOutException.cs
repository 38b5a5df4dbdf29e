using System;

namespace PrireFen.IxraVo {

    public class IxraVoTimeOutException : IxraVoException {
        public IxraVoTimeOutException(IxraVoID id_, string message_)
            : base(id_, message_) { }
        public IxraVoTimeOutException(IxraVoID id_, string message_, Exception inner_)
            : base(id_, message_, inner_) { }

        /// <summary>
        /// Turns a deadline into a remaining wait in milliseconds; throws IxraVoTimeOutException
        /// with expMsg_ once the deadline has passed. Example: 250 ms left gives 250.
        /// </summary>
        public static int CalcTimeout(IxraVoID id_, DateTime finishTime_, string expMsg_) {
            // The cast truncates toward zero, so 0.9 ms left becomes 0 and throws.
            int actualTimeout = (int)(finishTime_ - DateTime.Now).TotalMilliseconds;
            if (actualTimeout <= 0.0) {
                throw new IxraVoTimeOutException(id_, expMsg_);
            }
            return actualTimeout;
        } // CalcTimeout
    } // class IxraVoTimeOutException
} // ns
