/*
 * Runs a delegate with its arguments on a thread-pool thread and returns at once. The delegate and
 * arguments travel together in an InvokeData object, which one shared WaitCallback unpacks and
 * passes to DynamicInvoke. Exceptions from the call are caught on the worker thread and go no
 * further.
 */
using System;
using System.Threading;
using System.Reflection;


namespace PrireFen.Tools.Helper 
{
    /// <summary> Summary description for AsyncDelegateHelper. </summary>
    public class AsyncDelegateHelper {

        /// <summary>
        /// Execute an event handler
        /// by invoking through 
        /// using a threadpool thread
        /// </summary>
        public static void FireAndForget(Delegate d, params object[] args) {
            ThreadPool.QueueUserWorkItem(s_invokeCallback, new InvokeData(d, args));
        }
        /// <summary>
        /// One callback instance is reused for every queued call.
        /// </summary>
        static WaitCallback s_invokeCallback = new WaitCallback(InvokeDelegate);
        private static void InvokeDelegate(object state)
        {
            InvokeData invokeData = (InvokeData)state;
            try {
                // DynamicInvoke wraps anything the target throws in TargetInvocationException,
                // whose base exception is the original error.
                invokeData.MethodToInvoke.DynamicInvoke(invokeData.MethodArgs);
            } catch (TargetInvocationException ex ) {
                string exMessage = ex.Message;
                string baseExMessage = ex.GetBaseException().Message;
            } catch (Exception ex) {
                string exMessage = ex.Message;
            }
        }
        private class InvokeData
        {
            internal readonly Delegate MethodToInvoke;
            internal readonly object[] MethodArgs;

            internal InvokeData(Delegate d, object[] args)
            {
                MethodToInvoke = d;
                MethodArgs = args;
            }
        }
    }
}
