/*
 * String values for the Marshaller type attribute and for conversion kinds; the marshal and
 * unmarshal factories match the configured type against the first three.
 */
namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// Constant strings for Marshalling.
	/// </summary>
	public class MarshalConstants
	{

		public static readonly string MARSHAL_AUTOMATICALLY = "auto";
		public static readonly string MARSHAL_BY_CLASS = "hand";
		public static readonly string MARSHAL_BY_CLASS_FROM_STREAM = "hand_stream";
		public static readonly string CONVERT_BY_XSL = "xsl";
		public static readonly string CONVERT_BY_CLASS = "class";
	}
}
