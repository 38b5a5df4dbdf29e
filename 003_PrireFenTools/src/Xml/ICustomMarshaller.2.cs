using System.Xml;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// Document-based converter. Both directions hold the whole document in memory.
	/// </summary>
	public interface ICustomMarshaller
	{
		object UnMarshal(XmlDocument doc_);
		XmlDocument Marshal(object obj_);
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
