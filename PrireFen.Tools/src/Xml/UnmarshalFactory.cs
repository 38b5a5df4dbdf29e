/*
 * Rebuilds objects from XML using one Marshaller configuration. Both UnMarshal overloads branch on
 * its type string. For "auto", the MasterMarshaller singleton's PreserializationEnabled flag
 * chooses between a cached XmlSerializer and XmlPreSerializer. Other accepted kinds create a
 * custom marshaller by reflection from the configured assembly and type name. Any other value
 * throws MarshallingException.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using PrireFen.Tools.Helper;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// Summary description for UnmarshalFactory.
	/// </summary>
	internal class UnmarshalFactory
	{
		/// <summary>
		/// The only state of the factory; both overloads read it and never change it.
		/// </summary>
		private Marshaller configMarshal;
		internal UnmarshalFactory(Marshaller configMarshal_)
		{
			configMarshal = configMarshal_;
		}

        #region Unmarshalling
        /// <summary>
		/// Unmarshals an XmlReader
		/// </summary>
		/// <param name="input_">XmlReader to unmarshal</param>
		/// <returns>the unmarshalled object</returns>
		/// <exception cref="MarshallingException">on failure</exception>
		internal Object UnMarshal(XmlReader input_) 
		{
			Object ret;
			// The reader overload accepts "auto" and "hand_stream"; the document overload below
			// accepts "auto" and "hand" instead.
			if (configMarshal.type.Equals(MarshalConstants.MARSHAL_AUTOMATICALLY)) 
			{
				try 
				{
					if (!MasterMarshaller.Instance.PreserializationEnabled)
					{
						// On first use for an assembly and type pair, GetSerializer builds the
						// serializer and caches it, so later calls reuse the same instance.
						XmlSerializer ser = SerializerCache.Instance.GetSerializer(configMarshal.MarshalClass.Assembly, configMarshal.MarshalClass.Type);
						ret = ser.Deserialize(input_);
					}
					else
					{
						// The type is resolved from the configured names here, because
						// XmlPreSerializer looks up its reader and writer by Type.
						ret = XmlPreSerializer.Deserialize(ReflectHelper.GetTypeFromAssembly(configMarshal.MarshalClass.Assembly,configMarshal.MarshalClass.Type), input_);
					}
				} 
				catch (Exception exc) 
				{
					throw exc;
				}
			} 
			else if (configMarshal.type.Equals(MarshalConstants.MARSHAL_BY_CLASS_FROM_STREAM)) 
			{
				System.Reflection.Assembly asm = ReflectHelper.GetAssemblyByName(configMarshal.MarshalClass.Assembly);
				//dynamically instantiate object with Reflector from the option that's in the config file
				ICustomMarshaller customMarshaller = null;
				try 
				{
					customMarshaller = (ICustomMarshaller) asm.CreateInstance(configMarshal.MarshalClass.Type);
				} 
				catch (Exception exc) 
				{
					throw exc;
				}
				XmlDocument doc = new XmlDocument();
				// The whole element is read into memory first because ICustomMarshaller.UnMarshal
				// takes an XmlDocument, not a reader.
				doc.Load(input_);
				ret = customMarshaller.UnMarshal(doc);
			} 
			else 
			{
				throw new MarshallingException("Unmarshalling Type of " + configMarshal + " specified. This type is not allowed.");
			}
			return ret;
		}


		/// <summary>
		/// Unmarshal an XmlDocument.
		/// </summary>
		/// <param name="doc_">XmlDocument.</param>
		/// <returns>Reconstituted object based on contents of the XmlDocument.</returns>
		/// <exception cref="MarshallingException">Thrown on failure.</exception>
		internal Object UnMarshal(XmlDocument doc_) 
		{
			Object ret;
			if (configMarshal.type.Equals(MarshalConstants.MARSHAL_AUTOMATICALLY)) 
			{
				try 
				{
					if (!MasterMarshaller.Instance.PreserializationEnabled)
					{
						XmlSerializer ser = SerializerCache.Instance.GetSerializer(configMarshal.MarshalClass.Assembly, configMarshal.MarshalClass.Type);
						// XmlNodeReader lets the serializer read the in-memory document directly,
						// without writing it out as text.
						ret = ser.Deserialize(new XmlNodeReader(doc_));
					}
					else
					{
						ret = XmlPreSerializer.Deserialize(ReflectHelper.GetTypeFromAssembly(configMarshal.MarshalClass.Assembly,configMarshal.MarshalClass.Type), new XmlNodeReader(doc_));
					}
				} 
				catch (Exception exc) 
				{
					// Unlike the reader overload, failures here become a MarshallingException
					// whose message is the original message and stack trace joined by a space.
					throw new MarshallingException(exc.Message + ' ' + exc.StackTrace);
				}
			} 
			else if (configMarshal.type.Equals(MarshalConstants.MARSHAL_BY_CLASS)) 
			{
				System.Reflection.Assembly asm = ReflectHelper.GetAssemblyByName(configMarshal.MarshalClass.Assembly);

				//dynamically instantiate object with Reflector from the option that's in the config file
				ICustomMarshaller customMarshaller = null;
				try 
				{
					customMarshaller = (ICustomMarshaller) asm.CreateInstance(configMarshal.MarshalClass.Type);
				} 
				catch (Exception exc) 
				{
					throw exc;
				}
				ret = customMarshaller.UnMarshal(doc_);
			} 
			else 
			{
				// Reached for "hand_stream" as well, since this overload handles only "auto" and
				// "hand".
				throw new MarshallingException("Unmarshalling Type of " + configMarshal + " specified. This type is not allowed.");
			}

			return ret;

		}

        #endregion
	}

}
