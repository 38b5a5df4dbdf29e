/*
 * Wraps Monitor locking of one object for a using block. The lock is taken in the constructor
 * unless acquire_ is false, or later by Acquire or TryAcquire, and Dispose exits only when the
 * last acquire succeeded.
 */
using System;
using System.Threading;
using System.Runtime.Remoting.Messaging;

namespace PrireFen.Tools.General {
	public class ObjectLockGuard : ILock {
		protected object m_object;
		protected bool m_acquired;

		public ObjectLockGuard(object object_) : this(object_, true) {
		}

		public ObjectLockGuard(object object_, bool acquire_) {
			m_object = object_;
			m_acquired = false;
			if (acquire_) {
				Acquire();
			}
		}

		public IDisposable Acquire() {
			Monitor.Enter(m_object);
			m_acquired = true;
			return this;
		}

		public bool TryAcquire(int timeout_) {
			bool result;
			// A failed TryEnter clears the flag, so Dispose does not exit a monitor this thread
			// does not hold.
			if (Monitor.TryEnter(m_object, timeout_)) {
				m_acquired = true;
				result = true;
			} else {
				m_acquired = false;
				result = false;
			}
			return result;
		}

		public void Dispose(){
			if(m_acquired) {
				Monitor.Exit(m_object);
			}
		}
	}
}
