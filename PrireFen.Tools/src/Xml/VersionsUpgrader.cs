using System;
using System.Xml;
using System.Xml.Serialization;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// VersionsUpgrader is a version conversion container class.
	/// </summary>
	[XmlTypeAttribute(Namespace="")]
	public class VersionsUpgrader
	{
		//*************************************
		/// <summary>
		/// Version Number of Old version. (Unversioned, Default: Unversioned)
		/// </summary>
		[XmlElementAttribute(IsNullable = false)]
		public String VersionFrom;
		//*************************************
		/// <summary>
		/// Version Number of new version.
		/// </summary>
		[XmlElementAttribute(IsNullable = false)]
		public String VersionTo;
		//*************************************
		/// <summary>
		/// Converter used for the upgrade.
		/// </summary>
		[XmlElementAttribute(IsNullable = false)]
		public UpgradeConverter Converter;
		//*************************************
		[XmlAttribute()]
		public String type;
	}
}
