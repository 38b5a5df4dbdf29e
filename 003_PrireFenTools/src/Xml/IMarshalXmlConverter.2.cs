using System;
using System.Xml;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// This interface provides methods to convert a marshalled xml document
	/// to its next version.
	/// </summary>
	public interface IMarshalXmlConverter
	{
		//*************************************
		/// <summary>
		/// This method provides Version x to Version x+1 conversion.
		/// </summary>
		/// <param name="doc_">XmlDocument representing the old version.</param>
		/// <returns>XmlDocument representing the new version.</returns>
		XmlDocument ConvertToNextVersion(System.Xml.XmlDocument doc_);
	}
}
