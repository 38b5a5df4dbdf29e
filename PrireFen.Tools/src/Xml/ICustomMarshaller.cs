using System;
using System.Xml;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// This is the constituent to the factory that does the actual marshalling
	/// from Object->XmlDOM and from XmlDOM->Object
	/// </summary>
	public interface ICustomMarshaller
	{
		/// <summary>
		/// Mehotd called from the MarshalFactory in the Marshal method, when 
		/// the type is "hand".
		/// </summary>
		/// <param name="obj_">Object to marshal</param>
		/// <returns>XML document that is based on what's passed in</returns>
		XmlDocument Marshal(Object obj_);

		/// <summary>
		/// Method called from the UnmarshalFactory in the UnMarshal method, 
		/// when the type is "hand".
		/// </summary>
		/// <param name="doc_">XmlDocument associated with the Object to be made.</param>
		/// <returns>Object that the XML represents</returns>
		Object UnMarshal(XmlDocument doc_);
	}

	/// <summary>
	/// Streaming converter. It reads from or writes to the caller's reader and writer directly.
	/// </summary>
	public interface ICustomStreamMarshaller
	{
		object UnMarshal(XmlReader input_);
		void Marshal(object o_, XmlWriter output_);
	}
}
