/*
 * Holds a ReaderWriterLock's writer lock for a using block. It is acquired in the constructor
 * unless acquire_ is false, and Dispose releases it only when the last acquire left it held.
 */
using System;
using System.Threading;
using System.Runtime.Remoting.Messaging;

namespace PrireFen.Tools.General {
	public class WriteLockGuard : ILock {
		ReaderWriterLock m_lock;
		bool m_acquired;
		
		public WriteLockGuard(ReaderWriterLock lock_) : this(lock_, true) {
		}

		public WriteLockGuard(ReaderWriterLock lock_, bool acquire_) {
			m_lock = lock_;
			m_acquired = false;
			if (acquire_) {
				Acquire();
			}
		}

		public IDisposable Acquire() {
			TryAcquire( Timeout.Infinite);
			return this;
		}

		public bool TryAcquire(int timeout_) {
			m_lock.AcquireWriterLock(timeout_);

			// AcquireWriterLock throws on timeout rather than returning a result, so whether the
			// lock is held is read afterwards.
			m_acquired = m_lock.IsWriterLockHeld;
			return m_acquired;
		}

		public void Dispose() {
			if (m_acquired) {
				m_lock.ReleaseWriterLock();
			}
		}
	}
}
