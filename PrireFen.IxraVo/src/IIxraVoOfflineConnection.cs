/*
 * Connections are fed bytes by DataToConnection and answer through the OnData event; the server's
 * CreateNewConnection returns a bool and hands the connection back through an out parameter.
 */
namespace PrireFen.IxraVo
{
	public delegate void IxraVoOfflineResponseDelegate(byte [] bytes_, int start_, int length_);

	public interface IIxraVoOfflineConnection
	{
		IIxraVoOfflineConnection CreateNew();
		void DataToConnection(byte [] data_, int offset_, int size_);

		event IxraVoOfflineResponseDelegate OnData;
		event IxraVoVoidVoidDelegate OnDisconnect;

		void Close();
	}

	public interface IIxraVoOfflineServer
	{
		bool CreateNewConnection(IIxraVoEndPoint ep_, out IIxraVoOfflineConnection con_);
	}
}
