/*
 * Methods an implementer supplies for before serialization, after serialization and after
 * deserialization.
 */
namespace PrireFen.Tools.Xml
{
	public interface ISerializationNotify
	{
		void PostDeserialization();
		void PostSerialization();
		void PreSerialization();
	}
}
