/*
 * Tracks one asynchronous operation made of a fixed number of child operations, and completes it
 * once all of them have reported back. The caller sets the planned count in the constructor, then
 * gets one ChildOperation per piece of work through CreateChild, and each child reports through
 * its DoneOperation. Failures are collected in a synchronized list and combined into a single
 * exception. That exception is set on m_impl just before the user is notified, so the user sees
 * every child failure at once.
 */
using System;
using System.Collections;
using System.Threading;
using System.Text;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoMultiplexedAsyncOperation.
	/// </summary>
	public class IxraVoMultiplexedAsyncOperation : IxraVoCompositeAsyncOperation
    {
        /// <summary>
        /// Planned number of children. CreateChild refuses to create more than this, and
        /// ConstructException reports it as the total.
        /// </summary>
        protected int m_totalOperations;
        /// <summary>
        /// Counts calls to CreateChild. The atomic increment keeps two concurrent callers from both
        /// taking the last slot.
        /// </summary>
        protected int m_addedOperations;
        protected int m_pendingOperations;

        protected ArrayList m_exceptions =
            ArrayList.Synchronized(new ArrayList());

        protected Hashtable m_children =
            Hashtable.Synchronized(new Hashtable());

        public IxraVoMultiplexedAsyncOperation(IIxraVoLoop loop_,
            AsyncCallback cb_, object state_, int totalOperations_) : base(loop_, cb_, state_)
        {
            m_totalOperations = totalOperations_;
            // Because the count starts at the planned total, completion needs exactly
            // totalOperations reports. With fewer reports the user is never notified, so each
            // child must report exactly once.
            m_pendingOperations = totalOperations_;
        }

        public ChildOperation CreateChild(object targetInstance_)
        {
            // Creating more operations than planned is an error
            if (Interlocked.Increment(ref m_addedOperations) > m_totalOperations)
                throw new InvalidOperationException(
                    "Exceeded total number of operations");
            return new ChildOperation(this, targetInstance_);
        }

        internal void DoneOperation(Exception e_)
        {
            // The failure is stored before the decrement, so the last child's exception is already
            // in the list when ConstructException runs.
            if (e_ != null)
                m_exceptions.Add(e_);
            // pendingOperations starts at the planned total, so finishing children before all are
            // created cannot reach zero early. Only the child whose decrement reaches zero
            // completes the operation.
            if (Interlocked.Decrement(ref m_pendingOperations) == 0)
            {
                m_impl.Exception= ConstructException();
                m_impl.OperationDoneNotifyUser();
            }
        }

        /// <summary>
        /// Returns null when no child failed. Otherwise it builds one message. For example, with 2
        /// failures out of 5 it starts with "Failed to start {2} of {5} child sources", followed by
        /// "Exception 1:" and "Exception 2:" sections, each holding a message and a stack trace.
        /// </summary>
        protected Exception ConstructException()
        {
            if (m_exceptions.Count == 0)
                return null;
            
            // Case where one or more connections failed
            StringBuilder buf = new StringBuilder();
            buf.Append("Failed to start {");
            buf.Append(m_exceptions.Count);
            buf.Append("} of {");
            buf.Append(m_totalOperations);
            buf.Append("} child sources\n");

            int i = 0; // exception number
            foreach (Exception e in m_exceptions)
            {
                buf.Append("Exception ");
                // The increment happens before the append, so numbering starts at 1.
                buf.Append(i = i + 1);
                buf.Append(":\n");
                buf.Append(e.Message);
                buf.Append("\n");
                buf.Append(e.StackTrace);
            } 
            return new Exception(buf.ToString());
        }

        /// <summary>
        /// Handle given to each piece of work. It carries an arbitrary target object and forwards
        /// the child's completion, with or without an exception, to the parent.
        /// </summary>
        public class ChildOperation
        {
            protected IxraVoMultiplexedAsyncOperation m_parent; 
            protected object m_target;
            protected internal ChildOperation
                (IxraVoMultiplexedAsyncOperation parentOp_, object targetInstance_)
            {
                m_parent = parentOp_;
                m_target = targetInstance_;
            }

            public object Target
            {
                get
                {
                    return m_target;
                }
            }

            public void DoneOperation()
            {
                m_parent.DoneOperation(null);
            }
            public void DoneOperation(Exception e_)
            {
                m_parent.DoneOperation(e_);
            } 
        }
    }
}
