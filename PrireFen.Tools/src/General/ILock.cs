using System;

namespace PrireFen.Tools.General
{
	/// <summary>
	/// Interface defining a Lock model.
	/// </summary>
	public interface ILock : IDisposable
	{
		//*************************************
		/// <summary>
		/// Tryes to acquires a lock
		/// </summary>
		/// <returns>Returns an IDisposable connected to the ILock Instance</returns>
		IDisposable Acquire();
		//*************************************
		/// <summary>
		/// Tryes to acquire a lock for a specified amount of time.
		/// </summary>
		/// <param name="timeout_">Amount of time to wait.</param>
		/// <returns>True if lock is acquired. False if failed to acquire lock</returns>
		bool TryAcquire(int timeout_);
	}
}
