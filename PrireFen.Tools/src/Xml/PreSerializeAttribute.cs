using System;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// Attribute Serializer Class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PreSerializeAttribute : Attribute
	{
		/// <summary>
		/// Marker only; it carries no data.
		/// </summary>
		public PreSerializeAttribute()
		{
		}
	}
}
