/*
 * Both handshake contracts are marked Obsolete without the error flag, so code that uses them
 * still builds, with a warning; each out buffer must be set by implementations.
 */
using System;
namespace PrireFen.IxraVo
{
	[Obsolete("Version 2.0: Not supported")]
	public interface IIxraVoEstablisher
	{
		void Reset();
		IxraVoEstablishedEnum Establish(IxraVoBuffer in_, out IxraVoTCPSocketBuffer out_, IxraVoTCPConnection conn_);
	}

	[Obsolete("Version 2.0: Not supported")]
	public interface IIxraVoReEstablisher
	{
		void ResetForReEstablish();
		
		IxraVoEstablishedEnum ReEstablish(IxraVoTCPSocketBuffer in_, out IxraVoTCPSocketBuffer out_, IxraVoTCPConnection conn_);
	}
}
