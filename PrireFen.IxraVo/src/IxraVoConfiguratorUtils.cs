namespace PrireFen.IxraVo
{
	/// <summary>
	/// Helpers for reading the XML configuration.
	/// </summary>
	public class IxraVoConfiguratorUtils
	{
		/// <summary>
		/// An XPath step matching elements by local name, whatever namespace prefix they carry;
		/// "Host" gives "*[local-name()='Host']".
		/// </summary>
		public static string GetLocalNameXPath(string localName_)
		{
			return "*[local-name()='" + localName_ + "']";
		}
	}
}
