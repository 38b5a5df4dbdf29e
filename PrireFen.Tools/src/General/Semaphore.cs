/*
 * Wraps a native counting semaphore as a WaitHandle, so it can be waited on through the base
 * class. Create makes a new semaphore, named or not, and Open attaches to an existing named one.
 * Each acts only while no handle is held, so one must succeed before waiting or releasing.
 * ReleaseSemaphore raises the count through the native call, and Close hands the handle back so
 * Create or Open can run again.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace PrireFen.Tools.General {
	public sealed class Semaphore : WaitHandle {
		public const int SEMAPHORE_ALL_ACCESS = 0x1F0003;
		public const int SEMAPHORE_MODIFY_STATE = 0x00000002;
		public const int SYNCHRONIZE = 0x00100000;

		private string m_name;

		/// <summary>
		/// Leaves the instance without a handle, ready for a later Create or Open.
		/// </summary>
		public Semaphore() {
		}

		public Semaphore(int initialCount_, int maximumCount_) {
			Create(initialCount_, maximumCount_);
		}

		public Semaphore(int initialCount_, int maximumCount_, string name_) {
			Create(initialCount_, maximumCount_, name_);
		}

		public Semaphore(IntPtr securityAttribs_, int initialCount_, int maximumCount_, string name_) {
			Create(securityAttribs_, initialCount_, maximumCount_, name_);
		}

		public string Name {
			get {
				return m_name;
			}
		}

		public bool Create(int initialCount_, int maximumCount_) {
			return Create(initialCount_, maximumCount_, null);
		}

		public bool Create(int initialCount_, int maximumCount_, string name_) {
			return Create(IntPtr.Zero, initialCount_, maximumCount_, name_);
		}

		public bool Create(IntPtr securityAttribs_, int initialCount_, int maximumCount_, string name_) {
			bool result;
			// With a handle already held, returns false instead of replacing it.
			if (Handle == InvalidHandle) {
				Handle = CreateSemaphore(securityAttribs_, initialCount_, maximumCount_, name_);
				m_name = name_;
				// The native call fails with a null handle, which is kept as no handle at all.
				if (Handle == IntPtr.Zero) Handle = InvalidHandle;
				result = (Handle != InvalidHandle);
			} else {
				result = false;
			}
			return result;
		}
		
		/* Open will only attempt to open an existing semaphore. */
		public bool Open(string name_) {
			// Asks for full access and an inheritable handle.
			return Open(SEMAPHORE_ALL_ACCESS, true, name_);
		}
		public bool Open(int desiredAccess_, bool inheritHandle_, string name_) {
			bool result;
			if (Handle == InvalidHandle) {
				Handle = OpenSemaphore(desiredAccess_, inheritHandle_, name_);
				m_name = name_;
				if (Handle == IntPtr.Zero) Handle = InvalidHandle;
				result = Handle != InvalidHandle;
			} else {
				result = false;
			}
			return result;
		}

		public bool ReleaseSemaphore() {
			int previousCount = 0;
			// Releases one unit; the previous count is read into a local and dropped.
			return ReleaseSemaphore(1, ref previousCount);
		}

		public bool ReleaseSemaphore(int releaseCount_) {
			int previousCount = 0;
			return ReleaseSemaphore(releaseCount_, ref previousCount);
		}

		public bool ReleaseSemaphore(int releaseCount_, ref int previousCount_) {
			// Calls the native overload, which returns false when the release fails, for example
			// when the count would exceed the maximum given at creation.
			return ReleaseSemaphore(Handle, releaseCount_, ref previousCount_);
		}

		/// <summary>
		/// Setting the handle back to invalid makes a second Close do nothing and lets Create or
		/// Open run again.
		/// </summary>
		public override void Close() {
			if (Handle != InvalidHandle) {
				CloseHandle(Handle);
				Handle = InvalidHandle;
			}
		}

		/// <summary>
		/// These native calls return a null handle on failure, and Create and Open turn that into
		/// InvalidHandle.
		/// </summary>
		[DllImport("Kernel32.dll")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern IntPtr CreateSemaphore(IntPtr lpSec_, int initialCount_, int maximumCount_, string name);

		[DllImport("Kernel32.dll")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern IntPtr OpenSemaphore(int desiredAccess_, bool inheritHandle_, string name_);

		[DllImport("Kernel32.dll")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern bool ReleaseSemaphore(IntPtr hSemaphore_, int releaseCount_, ref int previousCount_);

		[DllImport("Kernel32.dll")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern bool CloseHandle(IntPtr hSemaphore_);
	}
}
