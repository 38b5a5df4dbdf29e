using System;
using System.Configuration;
using System.Collections;
using System.Xml;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// This class is the default implmeentation of IConfigurationSectionHandler for picking up
	/// the configuration information for the XmlPreSerializer.
	/// </summary>
	/// <remarks>
	/// Each element child of the section must carry a typeName and an assembly attribute:
	/// 
	///   &lt;type typeName="Sample.Namespace.SampleType" assembly="SampleAssembly" /&gt;
	///   </remarks>
	public class PreSerializeConfigSectionHandler : IConfigurationSectionHandler
	{
		public PreSerializeConfigSectionHandler(){}

		/// <summary>
		/// Back from NET1.1, but still usable. 
		/// </summary>
		public virtual object Create(object parent_, object configContext_, XmlNode section_) 
		{
			ArrayList typesToRegister = new ArrayList();
            foreach (XmlNode node in section_.ChildNodes)
			{
				// Skips comments and whitespace nodes so only elements must carry the attributes.
				if (node.NodeType != XmlNodeType.Element) 
				{ 
					continue;
				}
				PreSerTypeRW tconfig;
				try 
				{						         
                      // A missing attribute gives a null from the indexer, and the resulting
                      // exception is replaced by the generic message below.
                      String typeName = node.Attributes["typeName"].InnerText;
					  String assemblyName = node.Attributes["assembly"].InnerText;
					  tconfig = new PreSerTypeRW();
					  tconfig.TypeName = typeName;
					  tconfig.AssemblyName = assemblyName;
					
				}
				catch (Exception)
				{
					throw new Exception("The configuration file contains an invalid element.");
				}				
				typesToRegister.Add(tconfig);
			}

			// Returns a typed PreSerTypeRW array; an empty section yields an empty array.
			return typesToRegister.ToArray(typeof(PreSerTypeRW));		
		}
	}
}
