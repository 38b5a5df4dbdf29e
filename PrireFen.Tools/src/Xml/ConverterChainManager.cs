/*
 * Upgrades an XmlDocument one version at a time through registered converters. Each converter is
 * stored under its source version, and conversion keeps looking up the converter for the version
 * just reached until none is registered.
 */
using System;
using System.Xml;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// Chains version converters to bring an old document up to the current version.
	/// </summary>
	internal class ConverterChainManager
	{
		private class ConverterChain
		{
			public string FromVersion;
			public string ToVersion;
			public IMarshalXmlConverter Converter;
		}

		private System.Collections.Hashtable fromVersionsToConvertersList;

		
		public ConverterChainManager()
		{
			fromVersionsToConvertersList = new System.Collections.Hashtable();
		}

		public void AddConverterToChain(string fromVersion_, string toVersion_, IMarshalXmlConverter converter_) 
		{
			ConverterChain chain = new ConverterChain();
			chain.FromVersion = fromVersion_;
			chain.ToVersion = toVersion_;
			chain.Converter = converter_;
			// Hashtable.Add throws on a repeated source version, so each version can start only
			// one step.
			fromVersionsToConvertersList.Add(fromVersion_, chain);
		}
		
		public XmlDocument ConvertVersionToCurrent(string version_, XmlDocument doc_) 
		{
			XmlDocument newDoc = doc_;
			string latestVersion = version_;
			ConverterChain converterChain = (ConverterChain)fromVersionsToConvertersList[latestVersion];
			// Example: with steps 1 to 2 and 2 to 3 added, version 1 is converted twice and ends
			// at 3; a version with no entry returns doc_ unchanged.
			while (converterChain != null) 
			{
				newDoc = converterChain.Converter.ConvertToNextVersion(newDoc);
				latestVersion = converterChain.ToVersion;
				converterChain = (ConverterChain)fromVersionsToConvertersList[latestVersion];
			}
			return newDoc;
		}


	}
}
