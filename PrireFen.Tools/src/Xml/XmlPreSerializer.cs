using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Configuration;
using System.Xml.Serialization;
using System.Reflection;
using System.IO;
using PrireFen.Tools.Helper;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// Reader and writer classes and methods of a pre-serialized type.
	/// </summary>
	internal class TypeRW
	{
		/// <summary>
		/// The reader and writer methods are invoked on instances of these types created by
		/// Activator.
		/// </summary>
		public Type ReaderType;
		public MethodInfo ReadMethod;
		public MethodInfo WriteMethod;
		public Type WriterType;
	}

	/// <summary>
	/// Configuration and reader/writer data of a pre-serialized type.
	/// </summary>
	internal class PreSerTypeRW
	{
		public Type Type;
		public string TypeName;
		public string AssemblyName;
		public Assembly Assembly;
		/// <summary>
		/// Element name checked in CanDeserialize and turned into the method-name suffix by
		/// InitializePreSerializer.
		/// </summary>
		public String RootName;
		public TypeRW RW;
		public PreSerTypeRW()
		{
			this.RW = new TypeRW();
		}
	}

	/// <summary>
	/// Class for overriding standard serialization of Xml in order to 
	/// increase performance of serialization and loading.
	/// 
	/// To use this class, pass your object in whichever Serialize(...) or
	/// Deserialize(...) mehtod works for you.
	/// </summary>
	public class XmlPreSerializer
	{
		private static ArrayList serializerWhiteList;
		/// <summary>
		/// Keyed by Type; a type missing here falls back to a plain XmlSerializer.
		/// </summary>
		private static Hashtable typeToRW;
		private static PreSerTypeRW[] typesToPreSerialize;

		/// <summary>
		/// The name to use to refer to this 
		/// component's configuaration section handler.
		/// </summary>
		public static readonly string CONFIG_SECTION;

		private XmlPreSerializer()
		{
		}

		/// <summary>
		/// Adds a type to the whitelist, to suppress the assert that is generated
		/// in Debug mode in case a pre-serializer is not found.
		/// </summary>
		/// <param name="typeShortName"></param>
		public static void AddTypeToExclusionList(string typeShortName) 
		{
			// Entries are short type names, the text after the last dot, as compared in
			// ComplainAboutNotFindingSerializers.
			serializerWhiteList.Add(typeShortName);
		}

		/// <summary>
		/// Deserializes an opbject from a stream of its type.
		/// </summary>
		/// <param name="type_">The Type of the object we're deserializing.</param>
		/// <param name="stream_">The input stream to the serialized object.</param>
		/// <returns>The constructed object</returns>
		public static object Deserialize(Type type_, Stream stream_) 
		{
			XmlTextReader reader = new XmlTextReader(stream_);
			// Null resolver keeps external DTDs and entities from being fetched while reading.
			reader.XmlResolver = null;
			return Deserialize(type_, reader);
		}

		/// <summary>
		/// Derserializes an object from an XmlTextReader
		/// </summary>
		/// <param name="type_">Type of the object we're deserializing.</param>
		/// <param name="reader_">XmlTextReader to read the object from.</param>
		/// <returns>The constructed object</returns>
		public static object Deserialize(Type type_, XmlReader reader_) 
		{
			PreSerTypeRW pst = (PreSerTypeRW)typeToRW[type_];
			if (pst != null) 
			{
				SerializerWrapper ser = new SerializerWrapper(pst);
				// The result is discarded, so a root element that does not match still goes on to
				// Deserialize.
				ser.CanDeserialize(reader_);			
				return ser.Deserialize(reader_);			
			} 
			else 
			{
				ComplainAboutNotFindingSerializers(type_);
				// Builds a new XmlSerializer on each call, without the SerializerCache.
				XmlSerializer ser= new XmlSerializer(type_);
				return ser.Deserialize(reader_);
			}
		}

		/// <summary>
		/// Initializes the pre-serializer with the knowledge of a
		/// pre-serialized type class & method.
		/// </summary>
		/// <param name="pst_">The pre-serialized type data structure.</param>
		/// <returns>True if can serialize.</returns>
		/// <remarks>Implementation assumes that the reader class has a Read*[0-9] method and
		/// the writer class has a Write[0-9] method.</remarks>
		private static bool InitializePreSerializer(PreSerTypeRW pst_) 
		{
			// Types exported from this assembly
			Type[] types = pst_.Assembly.GetExportedTypes();
			// Method names end with "_" plus the root name with dots removed: "A.B.Item" becomes
			// "_ABItem".
			string sought = "_" + pst_.RootName;
			bool foundW = false;
			bool foundR = false;
			if (sought.IndexOf(".") != -1) 
			{
				StringBuilder nested = new StringBuilder();
				int pos = sought.IndexOf(".");
				while (pos != -1) 
				{
					nested.Append(sought.Substring(0, pos));
					sought = sought.Substring(pos+1);
					pos = sought.IndexOf(".");
				}
				sought = nested.ToString() + sought;
			}

			for (int i=0;i<types.Length;i++) 
			{
				// Types
				Type type = types[i];
				if (type.IsClass) 
				{
					// Methods on types
					MethodInfo[] methods = type.GetMethods();
					for (int j=0;j<methods.Length;j++) 
					{
						MethodInfo method = methods[j];
						// EndsWith can match more than one method; the last one scanned for each
						// prefix is kept.
						if (method.IsPublic && method.Name.EndsWith(sought)) 
						{
							if (method.Name.StartsWith("Read")) 
							{
								pst_.RW.ReaderType = method.DeclaringType;
								pst_.RW.ReadMethod = method;
								foundR = true;
							}
							if (method.Name.StartsWith("Write")) 
							{
								pst_.RW.WriterType = method.DeclaringType;
								pst_.RW.WriteMethod = method;
								foundW = true;
							}
						}
					}
				}
			}
			// Both a Read and a Write method are required; one without the other returns false.
			return (foundR && foundW);
		}

		/// <summary>
		/// Static constructor.
		/// </summary>
		static XmlPreSerializer()
		{
			CONFIG_SECTION = "XmlPreSerializer";
			serializerWhiteList = new ArrayList();
			typeToRW = new Hashtable();
			// Without the section every type takes the XmlSerializer fallback.
			typesToPreSerialize = (PreSerTypeRW[])ConfigurationManager.GetSection(CONFIG_SECTION);
			if (typesToPreSerialize == null)
			{
				return;
			}
			foreach (PreSerTypeRW pst in typesToPreSerialize)
			{
				pst.Assembly = Assembly.Load(pst.AssemblyName);
				pst.Type = pst.Assembly.GetType(pst.TypeName, true);
				// The root element name the XmlSerializer would give the type.
				pst.RootName = new XmlReflectionImporter().ImportTypeMapping(pst.Type).ElementName;
				// A type whose assembly lacks its Read/Write methods keeps the fallback.
				if (InitializePreSerializer(pst))
				{
					typeToRW[pst.Type] = pst;
				}
			}
		}

		/// <summary>
		/// Utility to give us a heads up that we need to make an appropriate
		/// pre-serializer routine instead of paying the XmlSerializer cost.
		/// </summary>
		/// <param name="type"></param>
		private static void ComplainAboutNotFindingSerializers(Type type) 
		{
			int lastNsSegment = type.ToString().LastIndexOf(".");
			// Short name is the part after the last dot, e.g. "Sample.Namespace.SampleType" gives
			// "SampleType".
			string typeName = type.ToString().Substring(lastNsSegment + 1);
			if (!serializerWhiteList.Contains(typeName)) 
			{
				// Debug.Assert fires only in Debug builds; in Release the fallback happens without
				// notice.
				System.Diagnostics.Debug.Assert(false,
					"Unable to find an appropriate pre-serializer for type: " 
					+ type.ToString()  
					+ " If this is intentional or temporary, add it to the XmlPreSerializer exclusion list.");
			}
		}

		/// <summary>
		/// Serializes an object to a TextWriter.
		/// </summary>
		/// <param name="o_">The object we're serializing.</param>
		/// <param name="textWriter_">The output of the serialized object.</param>
		public static void Serialize(object o_, TextWriter textWriter_) 
		{
			Type type = o_.GetType();
			PreSerTypeRW pst = (PreSerTypeRW)typeToRW[type];
			if (pst != null) 
			{
				SerializerWrapper ser = new SerializerWrapper(pst);
				ser.Serialize(textWriter_, o_);
			} 
			else 
			{
				ComplainAboutNotFindingSerializers(type);
				XmlSerializer ser= new XmlSerializer(type);
				ser.Serialize(textWriter_, o_);
			}
		}

		/// <summary>
		/// Serializes an object to a stream.
		/// </summary>
		/// <param name="type_">The type of the object(ignored).</param>
		/// <param name="o_">The object we're serializing.</param>
		/// <param name="stream_">The stream to serialize it to.</param>
		public static void Serialize(Type type_, object o_, Stream stream_) 
		{
			// Unlike the TextWriter overload, the fallback here raises no assert for a missing
			// pre-serializer.
			PreSerTypeRW pst = (PreSerTypeRW)typeToRW[type_];
			if (pst != null) 
			{
				SerializerWrapper ser = new SerializerWrapper(pst);
				ser.Serialize(stream_, o_);
			} 
			else 
			{
				XmlSerializer ser= new XmlSerializer(type_);
				ser.Serialize(stream_, o_);
			}
		}

		/// <summary>
		/// Our wrapper class for the pre-serialized types that overrides Serialize
		/// and Deserialize from the base class, so that the framework can call
		/// us transparently.
		/// </summary>
		private class SerializerWrapper : XmlSerializer 
		{
			private PreSerTypeRW pre;
			
			internal SerializerWrapper(PreSerTypeRW pst_) 
			{
				pre = pst_;
			}

			/// <summary>
			/// Override that verifies you're asking us to deserialize a 
			/// node whose root name is the same as us.
			/// </summary>
			/// <param name="xmlReader_">The reader to verify us against</param>
			/// <returns>True if this read method can deserialize, false otherwise</returns>
			public override bool CanDeserialize(XmlReader xmlReader_) 
			{				
				// True only when the reader is at a start element named exactly RootName.
				return xmlReader_.IsStartElement(pre.RootName);
			}

			/// <summary>
			/// Override that returns an instance of the Xml reader class we're intercepting.
			/// </summary>
			/// <returns>Instance of the Xml reader class we're intercepting.</returns>
			protected override XmlSerializationReader CreateReader() 
			{
				return (XmlSerializationReader)System.Activator.CreateInstance(pre.RW.ReaderType);
			}

			/// <summary>
			/// Override that returns an instance of the Xml writer class we're intercepting.
			/// </summary>
			/// <returns>Instance of the Xml writer class we're intercepting.</returns>
			protected override XmlSerializationWriter CreateWriter() 
			{
				return (XmlSerializationWriter)System.Activator.CreateInstance(pre.RW.WriterType);
			}

			/// <summary>
			/// Override that uses reflection to deserialize an object via a custom deserializer.
			/// </summary>
			/// <param name="reader_">The XmlSerializationLReader derived class.</param>
			/// <returns>The deserialized object.</returns>
			protected override object Deserialize(XmlSerializationReader reader_) 
			{
				// Read methods take no arguments and return the root object.
				object o = pre.RW.ReadMethod.Invoke(reader_, null);
				// Post-deserialization runs only on the wrapper path, not on the XmlSerializer
				// fallback.
				if (o is ISerializationNotify)
				{
					((ISerializationNotify)o).PostDeserialization();
				}
				return o;
			}

			/// <summary>
			/// Override that uses reflection to serialize an object via a custom serializer.
			/// </summary>
			/// <param name="objectToSerialize_">The object to serialize.</param>
			/// <param name="writer_">The custom writer.</param>
			protected override void Serialize(object objectToSerialize_, XmlSerializationWriter writer_) 
			{
				ISerializationNotify notify = null;
				if (objectToSerialize_ is ISerializationNotify)
					notify = (ISerializationNotify)objectToSerialize_;
				// Pre and post hooks bracket the write, so the object may adjust its state only
				// for the output.
				if (notify != null)
					notify.PreSerialization();

				object[] args = new object[1];
				args[0] = objectToSerialize_;
				pre.RW.WriteMethod.Invoke(writer_, args);

				// Skipped if the write throws, leaving PostSerialization uncalled.
				if (notify != null)
					notify.PostSerialization();
			}
		}
	}
}
