using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using PrireFen.IxraVo;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Class used for configuring a IIxraVoAddressList from XML.
	/// </summary>
	public abstract class IxraVoAddressListConfigurator
    {

		internal static readonly string addressListElName = "TCPAccessPoints";
		internal static readonly string addressElName = "AccessPoint";
		internal static readonly string addressHostElName = "Host";
		internal static readonly string addressPortElName = "Port";

		/// <summary>
		/// Constructor
		/// </summary>
        protected IxraVoAddressListConfigurator()
        {
        }

		/// <summary>
		/// Parses the XML and sets the values in the list
		/// </summary>
		/// <param name="reader_">XmlReader pointing to beginning of AddressList configuration info</param>
		/// <param name="addrList_">Address list we are configuring</param>
		public static void Configure(XmlReader reader_, IIxraVoAddressList addrList_)
		{
			ArrayList addrs = new ArrayList();

			// Elements are matched through local-name XPath helpers, so the same XML can be read
			// whatever namespace prefix it uses.
			XPathDocument doc = new XPathDocument(reader_);
			XPathNavigator root = doc.CreateNavigator();
			XPathNodeIterator nit = root.Select("//" +
				IxraVoConfiguratorUtils.GetLocalNameXPath(addressListElName) + "/" +
				IxraVoConfiguratorUtils.GetLocalNameXPath(addressElName));

			while( nit.MoveNext() )
			{
				XPathNavigator nav = nit.Current;
				// An access point missing Host or Port is skipped, not given the previous entry's.
				string host = null;
				string port = null;

				XPathNodeIterator nitHost = nav.Select(IxraVoConfiguratorUtils.GetLocalNameXPath(addressHostElName) );
				// nitHost has only one value at this point
				if( nitHost.MoveNext() )
					host = nitHost.Current.Value;

				XPathNodeIterator nitPort = nav.Select(IxraVoConfiguratorUtils.GetLocalNameXPath(addressPortElName) );
				// nitPort has only one value at this point
				if( nitPort.MoveNext() )
					port = nitPort.Current.Value;

                if (host != null && port != null)
                {
                    try
                    {
                        // An entry that IxraVoInetAddress rejects is skipped without an error,
                        // and later entries move up by one index.
                        addrs.Add(new IxraVoInetAddress(host + ":" + port));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
			
			int index=0;
			foreach (IxraVoInetAddress inetAddr in addrs)
			{
				// Addresses are set from index 0 in document order; existing list entries beyond
				// that count are left as they are.
				addrList_.SetAddress(index++, inetAddr);
			}
        }
	}
}
