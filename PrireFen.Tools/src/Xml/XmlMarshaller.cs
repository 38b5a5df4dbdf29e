using System;
using System.Xml;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// Summary description for XmlMarshaller.
	/// </summary>
	public class XmlMarshaller : Xml.ICustomMarshaller
	{
		/// <summary>
		/// Custome Marshalling.
		/// </summary>
		/// <param name="doc_">xml document from another source.</param>
		/// <returns>Same xml document.</returns>
		public XmlDocument Marshal(Object doc_)
		{
			// Marshal only accepts an XmlDocument and hands back the same instance, not a copy.
			if ( !(doc_ is XmlDocument) )
			{
				throw new MarshallingException("Required argument is not of type XmlDocument");
			}
			return (XmlDocument) doc_;
		}

		/// <summary>
		/// UnMarshalling.
		/// </summary>
		/// <param name="doc_">Xml document.</param>
		/// <returns>The xml document.</returns>
		public Object UnMarshal(XmlDocument doc_)
		{
			// Returns the document itself, so the caller gets the same DOM it passed in.
			return doc_;
		}
	}
}
