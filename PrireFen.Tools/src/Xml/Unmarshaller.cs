/*
 * Turns XML back into an object, taking either a loaded XmlDocument or an XmlReader, and picks the
 * route from the type string of the Marshaller given to the constructor. Automatic mode
 * deserializes into the configured type through a cached XmlSerializer, or through
 * XmlPreSerializer when the MasterMarshaller singleton enables preserialization. By-class modes
 * create the configured type by reflection and pass the XML to it: as a document for
 * ICustomMarshaller, or as the raw reader for ICustomStreamMarshaller. Only the reader overload
 * accepts the stream mode.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using PrireFen.Tools.General;
using PrireFen.Tools.Helper;

using System.Security.Permissions;
using System.Security;

namespace PrireFen.Tools.Xml
{
	internal class Unmarshaller
	{
		/// <summary>
		/// Source of the mode string and of the assembly and type names that every route reads.
		/// </summary>
		private Marshaller marshaller;
		public Unmarshaller(Marshaller configMarshal_)
		{
			marshaller = configMarshal_;
		}

		/// <summary>
		/// This method un marshals a document based on the marshalling type.
		/// </summary>
		/// <param name="doc_">Source document</param>
		public object UnMarshal(XmlDocument doc_) 
		{
			object obj;
			// The document overload accepts only two modes, so the stream mode ends in the
			// exception below.
			if (marshaller.type.Equals(MarshalConstants.MARSHAL_AUTOMATICALLY))
			{
				obj = UnMarshalAutomatically(doc_);
			}
			else if (marshaller.type.Equals(MarshalConstants.MARSHAL_BY_CLASS))
			{
				obj = UnMarshalByClass(doc_);
			}
			else
			{
				throw new MarshallingException("UnMarshalling Type of " + marshaller.type + " specified. This type is not allowed.");
			}
			
			return obj;
		}

		/// <summary>
		/// This method un marshals the reader contents based on the marshalling type.
		/// Types of classes are evaluated in run-time using reflection.
		/// </summary>
		/// <param name="input_">Input reader</param>
		public object UnMarshal(XmlReader input_) 
		{
			object obj;
			if (marshaller.type.Equals(MarshalConstants.MARSHAL_AUTOMATICALLY))
			{
				obj = UnMarshalAutomatically(input_); 
			}
			else if (marshaller.type.Equals(MarshalConstants.MARSHAL_BY_CLASS))
			{
				obj = UnMarshalByClass(input_);
			}
            else if (marshaller.type.Equals(MarshalConstants.MARSHAL_BY_CLASS_FROM_STREAM))
            {
                obj = UnMarshalByClassFromStream(input_);
            }
			else
			{
				throw new MarshallingException("Marshalling type " + marshaller.type + " is not recognized.");
			}

			return obj; 
		}

		private object UnMarshalAutomatically(XmlReader input_)
		{
			// Only the preserialization branch uses this assembly, to resolve the Type object. The
			// serializer branch looks the type up by its names.
			System.Reflection.Assembly asm  = ReflectHelper.GetAssemblyByName(marshaller.MarshalClass.Assembly);
            object result = null;
            
			// The setting is read from the singleton on each call, so changing it affects every
			// later unmarshal.
			if (!MasterMarshaller.Instance.PreserializationEnabled)
			{
				// The cache is keyed by the assembly name and the type name, not by a Type object.
				System.Xml.Serialization.XmlSerializer serial = SerializerCache.Instance.GetSerializer(marshaller.MarshalClass.Assembly, marshaller.MarshalClass.Type);
				result = serial.Deserialize(input_);
			}
			else
			{
				result = XmlPreSerializer.Deserialize(asm.GetType(marshaller.MarshalClass.Type), input_);
            }
			
			return result;
		}

		private object UnMarshalByClass(XmlReader input_)
		{			
			System.Reflection.Assembly asm  = ReflectHelper.GetAssemblyByName(marshaller.MarshalClass.Assembly);
			
			PrireFen.Tools.Xml.ICustomMarshaller customMarshaller = null;
			try
			{
                // A reflection failure, or a type that does not implement ICustomMarshaller and so
                // fails the cast, is rethrown as a MarshallingException that keeps only the
                // original message.
                customMarshaller = (PrireFen.Tools.Xml.ICustomMarshaller)asm.CreateInstance(marshaller.MarshalClass.Type);
			}
			catch (Exception exp)
			{
				throw new MarshallingException(exp.Message);
			}

			XmlDocument doc = new XmlDocument();

            // The rest of the reader is loaded into a DOM, because ICustomMarshaller works on an
            // XmlDocument, not a reader.
            doc.Load(input_);

			return customMarshaller.UnMarshal(doc);
		}

        private object UnMarshalByClassFromStream(XmlReader input_)
        {
            System.Reflection.Assembly asm = ReflectHelper.GetAssemblyByName(marshaller.MarshalClass.Assembly);

            ICustomStreamMarshaller customMarshaller = null;
            try
            {
                customMarshaller = (ICustomStreamMarshaller)asm.CreateInstance(marshaller.MarshalClass.Type);
            }
            catch (Exception exp)
            {
                throw new MarshallingException(exp.Message);
            }

            // Unlike the by-class route, the reader goes straight through, and no document is
            // built in between.
            return customMarshaller.UnMarshal(input_);
        }

		private object UnMarshalAutomatically(XmlDocument doc_)
		{
			System.Reflection.Assembly asm  = ReflectHelper.GetAssemblyByName(marshaller.MarshalClass.Assembly);			
			object result = null;
			if (!MasterMarshaller.Instance.PreserializationEnabled)
			{
				System.Xml.Serialization.XmlSerializer serial = SerializerCache.Instance.GetSerializer(marshaller.MarshalClass.Assembly, marshaller.MarshalClass.Type);
				// XmlNodeReader wraps the in-memory document, so the same reader-based
				// deserializers serve both overloads.
				result = serial.Deserialize(new System.Xml.XmlNodeReader(doc_));
			}
			else
			{
				result = XmlPreSerializer.Deserialize(asm.GetType(marshaller.MarshalClass.Type), new System.Xml.XmlNodeReader(doc_));
			}
			
			return result;
		}

		private object UnMarshalByClass(XmlDocument doc_)
		{			
			System.Reflection.Assembly asm  = ReflectHelper.GetAssemblyByName(marshaller.MarshalClass.Assembly);
			
			PrireFen.Tools.Xml.ICustomMarshaller customMarshaller = null;
			try
			{
                // Unlike the reader overload, a creation failure here leaves as its own exception
                // type, not wrapped in MarshallingException.
                customMarshaller = (PrireFen.Tools.Xml.ICustomMarshaller)asm.CreateInstance(marshaller.MarshalClass.Type);
			}
			catch (Exception exp)
			{
				throw exp;
			}
			
			return customMarshaller.UnMarshal(doc_);
		}
	}
}
