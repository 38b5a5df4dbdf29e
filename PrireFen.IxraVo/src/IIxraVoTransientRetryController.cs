/*
 * A controller for reconnecting after transient drops, with an on/off switch, a reconnect span, a
 * maximum timeout, and events for disconnect, retry and reconnect.
 */
using System;

namespace PrireFen.IxraVo
{
	public delegate void IxraVoTransientDisconnectDelegate(object sender_, IxraVoTransientDisconnectEventArgs args_);
	public delegate void IxraVoTransientRetryDelegate(object sender_, IxraVoTransientRetryEventArgs args_);
	public delegate void IxraVoTransientReconnectDelegate(object sender_, IxraVoTransientReconnectEventArgs args_);

	public enum IxraVoFailBackEnum
	{
		/// <summary>
		/// MAINTAIN_CONNECTION is 0, so it is the default IxraVoFailBackEnum value.
		/// </summary>
		MAINTAIN_CONNECTION, FAILBACK_TO_PRIMARY
	};

	public interface IIxraVoTransientRetryController
	{
		event IxraVoTransientDisconnectDelegate OnTransientDisconnect;
		event IxraVoTransientRetryDelegate OnTransientRetry;
		event IxraVoTransientReconnectDelegate OnTransientReconnect;

		bool TransientReconnect { get; set; }
		TimeSpan TransientReconnectSpan { get; set; }
		TimeSpan MaximumTimeout { get; set; }
	}
}
