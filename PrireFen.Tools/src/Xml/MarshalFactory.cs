using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using PrireFen.Tools.Helper;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// This is the factory that determines how an Object Marshalls itself based on
	/// configuration given to it.
	/// </summary>
	internal class MarshalFactory
	{
		private Marshaller configMarshal;
		private String schemaVersion;
				
		internal MarshalFactory(Marshaller configMarshal_, String version_)
		{
			configMarshal = configMarshal_;
			schemaVersion = version_;
		}
		
		#region Marshal XML
		/// <summary>
		/// Marshals an off the shelf object into an XmlDocument
		/// </summary>
		/// <param name="obj_">An object that we're going to marshal to XML</param>
		/// <returns>An XmlDocument representing the passed in object</returns>
		internal XmlDocument Marshal(Object obj_) 
		{
			XmlDocument doc;

			if (configMarshal.type.Equals(MarshalConstants.MARSHAL_AUTOMATICALLY)) 
			{
				doc = HandleObjectByAutoMarshal(obj_);
			} 
			else if (configMarshal.type.Equals(MarshalConstants.MARSHAL_BY_CLASS)) 
			{
				doc = HandleObjectByClassMarshal(obj_);
			} 
			else if (configMarshal.type.Equals(MarshalConstants.MARSHAL_BY_CLASS_FROM_STREAM)) 
			{
				doc = HandleObjectByStreamMarshal(obj_);
			} 
			else
			{
				// Concatenates the Marshaller object, so the message shows its type name, not the
				// mode string.
				throw new MarshallingException("Marshalling Type of " + configMarshal + " specified. This type is not allowed.");
			}

			return doc;
		}
		/// <summary>
		/// Builds an Xml Document representing the object 
		///  by serializing to a string and then parsing to Xml.
		/// </summary>
		/// <param name="obj_">Object that we want to represent in Xml.</param>
		/// <returns>
		/// An XmlDocument representing the object.
		/// </returns>
		/// <exception cref="MarshallingException">
		/// On faliure.
		/// </exception>
		private XmlDocument HandleObjectByAutoMarshal(Object obj_) 
		{
			StringBuilder sb = new StringBuilder();
			TextWriter writer = new StringWriter(sb);
			XmlDocument doc = new XmlDocument();
			// The flag is read per call, so toggling it switches paths for later calls only.
			if (!MasterMarshaller.Instance.PreserializationEnabled) 
			{
				XmlSerializer ser = SerializerCache.Instance.GetSerializer(configMarshal.MarshalClass.Assembly, configMarshal.MarshalClass.Type);
				ser.Serialize(writer, obj_);        	
				// The text is parsed back into a DOM so the version attribute can be set on it.
				doc.LoadXml(sb.ToString());
			} 
			else 
			{
				// validation occurs at construction, if we're here, we're validated.
				XmlPreSerializer.Serialize(obj_, writer);  
				doc.LoadXml(sb.ToString());
			}

			// Stamps the registered version, which UnMarshal(XmlReader) later compares against the
			// config.
			XmlHelper.SetVersionId(doc, schemaVersion);
			return doc;
		}

		/// <summary>
		/// Marshals an object into an XmlDocument, that foramt of which should be defined in a configuration file..
		/// </summary>
		/// <param name="obj_">An Object that we're going to marshal to Xml.</param>
		/// <returns>An XmlDocument that represents the passed in object.</returns>
		/// <exception cref="MarshallingException">Thrown on failure.</exception>
		private XmlDocument HandleObjectByClassMarshal(Object obj_) 
		{
			System.Reflection.Assembly asm = ReflectHelper.GetAssemblyByName(configMarshal.MarshalClass.Assembly);
			//dynamically instantiate object with Reflector from the option that's in the config file
			ICustomMarshaller customMarshaller = null;
			try 
			{
				// A type not found makes CreateInstance return null, and the call below then
				// throws NullReferenceException.
				customMarshaller = (ICustomMarshaller) asm.CreateInstance(configMarshal.MarshalClass.Type);
			} 
			catch (Exception exc) 
			{
				// Rethrowing with "throw exc" resets the stack trace to this line.
				throw exc;
			}
			return customMarshaller.Marshal(obj_);
		}

		/// <summary>
		/// Lets the configured ICustomStreamMarshaller write the object straight into a new
		/// XmlDocument.
		/// </summary>
		private XmlDocument HandleObjectByStreamMarshal(Object obj_) 
		{
			System.Reflection.Assembly asm = ReflectHelper.GetAssemblyByName(configMarshal.MarshalClass.Assembly);
			ICustomStreamMarshaller customMarshaller = (ICustomStreamMarshaller) asm.CreateInstance(configMarshal.MarshalClass.Type);
			XmlDocument doc = new XmlDocument();
			using (XmlWriter writer = doc.CreateNavigator().AppendChild())
			{
				customMarshaller.Marshal(obj_, writer);
			}
			return doc;
		}

		#endregion
	}
}
