/*
 * A retry controller with a retry switch, a read-only retry state and its change event, two
 * timeouts and a retry count with a settable maximum.
 */
using System;

namespace PrireFen.IxraVo
{
	// Enums
	public enum IxraVoRetryEnum
	{ 
		/// <summary>
		/// ENABLED is 0, so a default IxraVoRetryEnum value means retrying is enabled.
		/// </summary>
		ENABLED, DISABLED
	};

	public enum IxraVoRetryControllerStateEnum
	{
		INVALID, RETRYING
	}


	// Delegates
	public delegate void IxraVoRetryControllerDelegate(object sender_, IxraVoRetryControllerEventArgs state_);
	
	// Interface
	public interface IIxraVoRetryController
	{
		IxraVoRetryEnum Retrying { get; set; }
		IxraVoRetryControllerStateEnum RetryState { get; }
		event IxraVoRetryControllerDelegate OnRetryState;
		TimeSpan MaximumTimeOut { get; set; }
		TimeSpan CurrentTimeOut { get; }
		int RetryCount { get; }
		int MaxRetries { get; set; }
		void Reset();
	}

}
