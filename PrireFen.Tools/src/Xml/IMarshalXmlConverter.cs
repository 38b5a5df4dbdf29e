using System;
using System.Xml;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// This interface defines what a marshal converter needs to support.
	/// </summary>
	public interface IMarshalXmlConverter
	{
		/// <summary>
		/// Add a reference to the converter of the next version.
		/// </summary>
		/// <param name="nextXmlConverter_">The next version to convert to.</param>
		void SetNextXmlConverter(IMarshalXmlConverter nextXmlConverter_);

		/// <summary>
		/// Convert a version-old Xml into a next-version Xml.
		/// </summary>
		/// <param name="doc_">The old version document.</param>
		/// <returns>An up-version document.</returns>
		XmlDocument ConvertToNextVersion(XmlDocument doc_);
	}
}
