using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using PrireFen.Tools.Helper;
using PrireFen.Tools.Log;
using PrireFen.Tools.Log.Interfaces;
using System.Collections;
using System.Reflection;

namespace PrireFen.Tools.Xml
{
	#region MarshallerConfig and its dependencies
	#region Class/Enums

	/// <summary>
	/// Names a type and its assembly, used to find a serializer or a custom marshaller by
	/// reflection.
	/// </summary>
	public class MarshalClass 
	{
		[XmlElementAttribute(IsNullable=false)]
		public string Type;
		[XmlElementAttribute(IsNullable=false)]
		public string Assembly;
	}

	/// <summary>
	/// One registration: RootTag and ObjectInOutType are the two lookup keys, and Version is
	/// written into marshalled documents.
	/// </summary>
	public class MarshalConfig
	{
		[XmlElementAttribute(IsNullable=false)]
		public string Version;
		[XmlElementAttribute(IsNullable=false)]
		public string RootTag;
		[XmlElementAttribute(IsNullable=false)]
		public string ObjectInOutType;
		[XmlElementAttribute(IsNullable=false)]
		public Marshaller Marshal;
		[XmlElementAttribute("PreviousVersions", IsNullable=false)]
		public PreviousVersions[] PreviousVersions;
	}

	public class Marshaller
	{
		[XmlElementAttribute(IsNullable=false)]
		public MarshalClass MarshalClass;
		/// <summary>
		/// Marshalling mode, compared against the MarshalConstants strings; any other value makes
		/// marshalling throw.
		/// </summary>
		[XmlAttributeAttribute()]
		public string type;
	}
	#endregion

	#region Instance
	/// <summary>
	/// The PreviousVersions section of the configuration file.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="")] 
	public class PreviousVersions
	{
		[XmlElementAttribute("Upgrader", IsNullable=false)]
		public VersionsUpgrader[] Upgrader;
	}
	#endregion

	/// <summary>
	/// The class that represents the actual configuration file.
	/// </summary>
	[XmlRootAttribute(Namespace="", IsNullable=false), PreSerialize]
	public class MasterMarshallerConfig
	{
		[XmlElementAttribute("MarshalConfig", IsNullable=false)]
		public MarshalConfig[] MarshalConfig;
		[XmlAttributeAttribute()]
		public double versionId;
	}
	#endregion

	/// <summary>
	/// 
	/// MasterMarshaller -- singleton object that 
	/// contains configuration information 
	/// for Xml marshalling and serialization.
	/// </summary>
	public class MasterMarshaller
	{
		#region Instance Variables
		/// <summary>
		/// Created in the static constructor, so every caller shares one registry of
		/// configurations.
		/// </summary>
		private static MasterMarshaller instance;
		/// <summary>
		/// If ture, uses pre-serializing power to serialize obejcts - improved performance.
		/// </summary>
		private bool mPreSerializationEnabled = false;
		private IDictionary rootTags = new Hashtable();
		private IDictionary objTypeTags = new Hashtable();
		#endregion

		private MasterMarshaller()
		{
		}

		static MasterMarshaller()
		{
			instance = new MasterMarshaller();
		}

		/// <summary>
		/// True if just-in-time, binary serialization optimization is enabled.
		/// </summary>
		public bool PreserializationEnabled
		{
			get
			{
				return mPreSerializationEnabled;
			}
			set
			{
				mPreSerializationEnabled = value;
			}
		}

		public static MasterMarshaller Instance
		{
			get{return instance;}
		}

		#region Xml ==> Object
		/// <summary>
		/// Transforms an XmlDocument into an configuration object,
		/// using configuration set on the MasterMarshaller
		/// </summary>
		/// <param name="doc">
		/// XmlDocument that we want to transform into an Object
		/// </param>
		/// <returns>
		/// Proper object that the doc represents, based
		/// on the MasterMarshaller's configuration
		/// </returns>
		public Object UnMarshal (XmlDocument doc_) 
		{
			// Lookup is by element name only, so a namespace prefix on the root element makes it
			// unrecognised.
			String rootTag = doc_.DocumentElement.Name;
			MarshalConfig config = FindMarshallerByRootTag(rootTag);
			if ( config == null ) 
			{
				throw new MarshallingException("Attempted to Unmarshal unrecognized Xml - RootTag: " + rootTag);
			}

			// The version is read but not used; documents of any version go straight to the
			// factory.
			String inputVersion = XmlHelper.GetVersionId(doc_);

			UnmarshalFactory uFact = new UnmarshalFactory(config.Marshal);				
			return uFact.UnMarshal(doc_);

		}





		/// <summary>
		/// Converts an Xml as a textstream into a Xml Document.
		/// </summary>
		/// <param name="doc_">
		/// Xml text to be converted.
		/// </param>
		/// <returns>
		/// XmlDocument instance.
		/// </returns>
		/// <exception cref="MarshallingException">
		/// Thrown on failure.
		/// </exception>
		public Object UnMarshal(XmlReader input_) 
		{
			try 
			{
				// The reader must already sit on the root element, since its current name is taken
				// as the root tag.
				String rootTag = input_.Name;
				MarshalConfig config = FindMarshallerByRootTag(rootTag);
				if ( config == null )
					throw new MarshallingException("Can't find configuration information for unmarshaling element " + rootTag);
				// Documents with no version attribute are passed on unchanged.
				if (input_.MoveToAttribute(XmlHelper.VERSION_ID_ATTRIBUTE)) 
				{
					string version = input_.Value;
					// Returns the reader from the attribute to the element so the serializer
					// starts at the root.
					input_.MoveToElement();        

					if (!version.Equals(config.Version))
						input_ = UnMarshalExt(input_, config);
				}
				// Unmarshaller takes "hand" from a reader too, and "hand_stream" through
				// ICustomStreamMarshaller.
				Unmarshaller uFact = new Unmarshaller(config.Marshal);
				return uFact.UnMarshal(input_);
			} 
			catch (XmlException exc) 
			{
				throw new MarshallingException(exc.Message);
			}	
		}

		/// <summary>
		/// Extended method to unmarshal.
		/// </summary>
		/// <param name="input">Input XmlReader.</param>
		/// <param name="config">Configuration of Marshaller.</param>
		/// <returns>Converted XmlReader.</returns>
		private XmlReader UnMarshalExt(XmlReader input, MarshalConfig config) 
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(input);
			return new XmlNodeReader(doc.DocumentElement);
		}
		#endregion

		#region Object ==> Xml
		/// <summary>
		/// Transforms an Object into an XmlDocument,
		/// using configuration set on the MasterMarshaller
		/// </summary>
		/// <param name="obj">Object that we want to transform into an XmlDocument</param>
		/// <returns>XmlDocument based on the configuration and the Obj passed in</returns>
		/// <exception cref="MarshallingException">
		/// If unable to find configuration to marshal instance.
		/// </exception>
		public XmlDocument Marshal(Object obj_) 
		{
			MarshalConfig config = FindMarshallerByObject(obj_);
			// An unregistered type returns null instead of throwing, unlike unmarshalling.
			if ( config == null ) return null;
			MarshalFactory mFact = new MarshalFactory(config.Marshal, config.Version);
			return mFact.Marshal(obj_);
		}
		#endregion

        #region Helpers

        /// <summary>
		/// Does an UnMarshal using the Default instance.
		/// </summary>
		/// <param name="doc_">An XML document to unmarshal.</param>
		/// <returns>The Unmarshalled object.</returns>
		public static Object DoUnMarshal(XmlDocument doc_) 
		{
			return Instance.UnMarshal(doc_);
		}

		/// <summary>
		/// Does a Marshal using the Default instance.
		/// </summary>
		/// <param name="obj_">Object to Marshal into an XML document.</param>
		/// <returns>Th Marshaled XMl document.</returns>
		public static XmlDocument DoMarshal(Object obj_) 
		{
			return Instance.Marshal(obj_);
		}

		#region Config
		/// <summary>
		/// Looks for Marshaller configuation based on an XmlString passed in.
		/// </summary>
		/// <param name="rootTag_">Specific root tag to search for.</param>
		/// <returns>MarshalItem associated with rootTag_ input.</returns>
		private MarshalConfig FindMarshallerByRootTag(String rootTag_) 
		{
			return (MarshalConfig)rootTags[rootTag_];
		}

		/// <summary>
		/// Looks for Marshaller configuation based on an object passed in.
		/// </summary>
		/// <param name="rootTag_">Specfici object instance to search for.</param>
		/// <returns>MarshalItem associated with rootTag_ input.</returns>
		private MarshalConfig FindMarshallerByObject(Object obj_) 
		{
			// Keyed by the full type name, so ObjectInOutType must match GetType().FullName
			// exactly; subclasses are not matched.
			return (MarshalConfig)objTypeTags[obj_.GetType().FullName];
		}

		/// <summary>
		/// Returns the root tag name assocaited with an object.
		/// </summary>
		/// <param name="obj_">Object to search for.</param>
		/// <returns>Root tag of XML specfic to this object.</returns>
		public string FindRootTagForObject(Object obj_) 
		{
			MarshalConfig config = FindMarshallerByObject(obj_);
			if ( config != null ) 
			{
				return config.RootTag;
			} 
			return null;
		}
        #endregion

        #region Configuration
        /// <summary>This method is the only way to add a marshal config"</summary>
		/// <param name="MasterMarshallerConfig">Config object</param>
		/// <param name="overwrite_">if true, overwrites any existing configs</param>
		/// <exception cref="MarshallingException">No selectVersion_ found for versioned configuration</exception>
		/// <remarks>
		/// This method is the only way to add a Marshal to the MasterMarshaller.
		/// </remarks>
        public void AddConfig(MasterMarshallerConfig config_, bool overwrite_)
        {
            // A null config is ignored, but a config with a null MarshalConfig array throws in the
            // loop.
            if (config_ == null)
            {
                return;
            }
            foreach (MarshalConfig con in config_.MarshalConfig)
            {
                // we allow marshallers to add additional root tags as they are being configured.
                // useful for when we do maintain some acceptable backcompat (like in the GS)...
                if ( rootTags[con.RootTag] == null ||  overwrite_ )
                {
                    //We also check object In and Out Types
                    // if an object type is in multiple configurations -- BAD
                    MarshalConfig foundObject = (MarshalConfig)objTypeTags[con.ObjectInOutType];
                    if ( foundObject == null || overwrite_ ) 
                    {
                        rootTags[con.RootTag] = con;
                        objTypeTags[con.ObjectInOutType] = con;

                    }
                    else if ( foundObject != null )
                        if ( !(foundObject.Marshal.MarshalClass.Type.Equals(con.Marshal.MarshalClass.Type)) )
                        {
                            throw new MarshallingException("Two configurations added with the same object type: " + con.ObjectInOutType);
                        }
                        else	//Just support multiple RootTags since the object is the same
                            rootTags[con.RootTag] = con;
                }
                else 
                {
                    throw new MarshallingException("Two configurations added with the same root tag: " + con.RootTag);
                }	
                // Auto configs queue their serializers now, so the first marshal builds them in
                // one batch.
                if (con.Marshal.type.Equals(MarshalConstants.MARSHAL_AUTOMATICALLY) 
                    && con.Marshal.MarshalClass.Assembly != null
                    && con.Marshal.MarshalClass.Type != null)
                {
                    SerializerCache.Instance.CacheSerializer(con.Marshal.MarshalClass.Assembly, con.Marshal.MarshalClass.Type);
			
                }
            }
          
        }


        /// <summary>
		/// Add a configuration to Master Marshaller using an existing reader.
		/// </summary>
		/// <param name="config_">XmlReader within configuration.</param>
		public void AddConfig(XmlReader config_, bool overwrite_)
		{
			XmlSerializer ser = new XmlSerializer(typeof(MasterMarshallerConfig));
			MasterMarshallerConfig configFile = (MasterMarshallerConfig) ser.Deserialize(config_);
			AddConfig(configFile, overwrite_);
		}

		/// <summary>
		/// Method of reading in a configuration and applying to MasterMarshaller.
		/// </summary>
		/// <param name="resourceStream">Stream of configuration file.</param>
		/// <param name="overwrite_">If true, configuration replaces current configuration.</param>
		public void AddConfig(System.IO.Stream configStream_, bool overwrite_) 
		{
			XmlTextReader reader = new XmlTextReader(configStream_);
			// Null resolver stops the reader from fetching external DTDs or entities named in the
			// config.
			reader.XmlResolver = null;
			AddConfig(reader, overwrite_);
		}

		#endregion

        #region Tags

        /// <summary>
		/// Provides iteration of all RootTags previously registered.
		/// </summary>
		public string[] RootTags
		{
			get
			{
				// Returns null, not an empty array, when nothing is registered.
				if (rootTags.Count == 0) 
				{
					return null;
				}
				else 
				{
					string[] ret = new String[rootTags.Count];
					int i=0;
					// Several tags can map to one config, so values can repeat a config's RootTag
					// instead of listing every key.
					foreach(MarshalConfig config in rootTags.Values) 
					{
						ret[i] = config.RootTag;
						i++;
					}
					return ret;
				}
			}
		}

		/// <summary>
		/// Provides iteration of all Object Types registered.
		/// </summary>
		public String[] ObjectTypes 
		{
			get 
			{
				// Returns null when empty; types are keyed once each, so no duplicates.
				if (objTypeTags.Count == 0) 
				{
					return null;
				}
				else 
				{
					String[] ret = new String[objTypeTags.Count];
					int i=0;
					foreach (MarshalConfig config in objTypeTags.Values) 
					{
						ret[i] = config.ObjectInOutType;
						i++;
					}
					return ret;
				}
			}
		}
        #endregion
        #endregion
	}
}
