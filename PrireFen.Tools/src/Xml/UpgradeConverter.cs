using System;
using System.Xml;
using System.Xml.Serialization;
using PrireFen.Tools.Helper;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// The UpgradeConverter.
	/// </summary>
	[XmlTypeAttribute(Namespace="")]
	public class UpgradeConverter
	{
		/// <summary>
		/// Only one of XSLFile or Assembly and Type is expected per converter, going by the "xsl"
		/// and "class" modes.
		/// </summary>
		[XmlElementAttribute(IsNullable=false)]
		public string XSLFile;
		[XmlElementAttribute(IsNullable=false)]
		public string Assembly;
		[XmlElementAttribute(IsNullable=false)]
		public string Type;
	}

	/// <summary>
	/// Summary description for CurrentVersionsManager.
	/// </summary>
	internal class CurrentVersionsManager
	{
		private PreviousVersions config;

		internal CurrentVersionsManager(PreviousVersions config_)
		{
			config = config_;
		}

        /// <summary>
        /// Create the specified converter.
        /// </summary>
        /// <param name="assembly_">Assembly Name.</param>
        /// <param name="type_">Type Name.</param>
        /// <returns>An IMarshalXmlConverter.</returns>
        private IMarshalXmlConverter CreateConverter(string assembly_, string type_)
        {
            System.Reflection.Assembly asm = ReflectHelper.GetAssemblyByName(assembly_);
            // Returns null when the type is not in the assembly; a type not implementing the
            // interface throws on the cast.
            return (IMarshalXmlConverter)asm.CreateInstance(type_);
        }
	}
}
