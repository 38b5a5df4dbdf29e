using System;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;
using PrireFen.Tools.Helper;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// SerializerCache will CACHE and return XmlSerializers per assembly and type names. This
	/// class exists because the XmlSerializer performs caching of Assemblies _if and only if_ they
	/// are created by the same instance. This mean that two different XmlSerializers that
	/// have been instantiated using the same signature...even if the same type (version is different)
	/// will take a lot longer to construct. Use this class when constructing XmlSerializers.
	/// </summary>
	public class SerializerCache
	{
		private static SerializerCache instance;
		/// <summary>
		/// Keys are "assembly:type" strings; built serializers live here and pending Types in
		/// serializersToConstruct.
		/// </summary>
		private Hashtable serializers;
		private Hashtable serializersToConstruct;

		static SerializerCache()
		{
			instance = new SerializerCache();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		private SerializerCache()
		{
			serializers = new Hashtable();
			serializersToConstruct = new Hashtable();
		}

		/// <summary>
		/// Singleton Instance of this class.
		/// </summary>
		public static SerializerCache Instance
		{
			get {return instance;}
		}

		/// <summary>
		/// Creates a key for hashtable storage based on assembly and type name.
		/// </summary>
		/// <param name="assembly_">Assembly Name.</param>
		/// <param name="type_">Type name.</param>
		/// <returns></returns>
		private object MapKey(string assembly_, string type_) 
		{
			return assembly_ + ":" + type_;
		}

		/// <summary>
		/// Sees if serializer exists.
		/// </summary>
		/// <param name="assembly_">Assembly Name.</param>
		/// <param name="type_">Type Name.</param>
		/// <returns>True/false whethe rserializer exists.</returns>
		private bool ExistsSerializer(string assembly_, string type_) 
		{
			object key = MapKey(assembly_, type_);
			// Counts pending entries as existing, so GetSerializer goes through ObtainSerializer,
			// which builds them.
			return serializers.ContainsKey(key) 
				|| serializersToConstruct.ContainsKey(key);
		}

		/// <summary>
		/// Gets the serializer.
		/// </summary>
		/// <param name="assembly_">Assembly Name.</param>
		/// <param name="type_">Type Name.</param>
		/// <returns>XmlSerializer.</returns>
		private XmlSerializer ObtainSerializer(string assembly_, string type_) 
		{
			object key = MapKey(assembly_, type_);
			// Any pending key triggers a build of every pending type, not just this one.
			if (serializersToConstruct.Contains(key)) 
			{
				ConstructSerializers();
			}

			if (!serializers.Contains(key)) {
				throw new MarshallingException("Trying to get a non existant serializer");
			}

			// Reads of serializers are not locked while ConstructSerializers may add to it.
			return (XmlSerializer)serializers[key];
		}

		/// <summary>
		/// Builds all serializers marked for construction.
		/// </summary>
		private void ConstructSerializers() 
		{		
			lock(serializersToConstruct) 
			{
				// Rechecked under the lock since another thread may have built the batch already.
				if (serializersToConstruct.Count > 0) 
				{
					Type[] types = new Type[serializersToConstruct.Count];
					object[] keys = new object[serializersToConstruct.Count];
					int pos = 0;

					foreach(object key in serializersToConstruct.Keys) 
					{
						types[pos] = (Type)serializersToConstruct[key];
						keys[pos] = key;
						pos++;
					}
					DateTime now = DateTime.Now;
					Int64 nowTicks = now.Ticks;
					// FromTypes returns serializers in the same order as the types, which keeps
					// types and keys aligned by index.
					XmlSerializer[] sers;
					try
					{
						sers = XmlSerializer.FromTypes(types);
					}
					catch (InvalidOperationException)
					{
						// One type the serializer cannot handle fails the whole batch, so each type
						// is then built alone; one that still fails is left out of serializers.
						sers = new XmlSerializer[types.Length];
						for (int i=0;i<types.Length;i++)
						{
							try { sers[i] = new XmlSerializer(types[i]); } catch (InvalidOperationException) {}
						}
					}
					// Elapsed seconds (ticks per second is 10,000,000); computed but not used.
					double elapsed = (DateTime.Now.Ticks - nowTicks)/10000000.0;
					for (int i=0;i<keys.Length;i++) 
					{
						// Add throws if the key is already built; the check in CacheSerializer
						// keeps keys out of both tables at once.
						if (sers[i] != null) serializers.Add(keys[i], sers[i]);
						serializersToConstruct.Remove(keys[i]);
					}
				}
			}

		}

		/// <summary>
		/// Marks an assembly and type name for XmlSerailizer construction. 
		/// 
		/// This just marks what should be constructed, to obtain a cached serializer,
		/// call GetSerializer.
		/// 
		/// To construct all serializers marked for construction, call ConstructSerializers.
		/// ConstructSerializers is automatically called when GetSerializer is called.
		/// </summary>
		/// <param name="assembly_">Assembly Name.</param>
		/// <param name="type_">Type Name.</param>
		public void CacheSerializer(string assembly_, string type_) 
		{
			lock(serializersToConstruct) 
			{
				object key = MapKey(assembly_, type_);
				if (!serializersToConstruct.Contains(key) && !serializers.Contains(key)) 
				{
					// The type is resolved when queued, so a bad assembly or type name surfaces
					// here.
					Type type = ReflectHelper.GetTypeFromAssembly(assembly_, type_);
					serializersToConstruct.Add(key, type);
				}
			}
		}

		/// <summary>
		/// Get an XmlSerializer, either previous cached or constructed.
		/// </summary>
		/// <param name="assembly_">Assembly Name.</param>
		/// <param name="type_">Type Name.</param>
		/// <returns></returns>
		public XmlSerializer GetSerializer(string assembly_, string type_) 
		{
			XmlSerializer ser;
			if (this.ExistsSerializer(assembly_, type_)) 
			{
				ser = ObtainSerializer(assembly_, type_);
			} 
			else 
			{
				this.CacheSerializer(assembly_, type_);
				ser = ObtainSerializer(assembly_, type_);
			}
			return ser;
		}

	}
}
