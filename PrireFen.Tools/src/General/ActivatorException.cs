/*
 * Exception type whose constructors only forward their arguments to System.Exception, adding no
 * state of its own.
 */
using System;

namespace PrireFen.Tools.General {
    public class ActivatorException : System.Exception {
        // Constructor
        public ActivatorException(string msg_) : base(msg_)
        {
        }
        /// <summary>
        /// e_ becomes InnerException, so code that catches this can still inspect the original
        /// failure.
        /// </summary>
        public ActivatorException(string msg_, System.Exception e_) : base(msg_, e_)
        {
        }
    }
}
