using System;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// Defines the xml configurator to marshal-unmarshall a class
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class XmlConfiguratorAttribute : Attribute
	{
		/// <summary>
		/// Type of to-be-marshalled class
		/// </summary>
		protected internal Type m_type;

		/// <summary>
		/// Constructor of xmlconfigurator
		/// </summary>
		/// <param name="type_">Type of to-be-marshalled class</param>
		public XmlConfiguratorAttribute(Type type_)
		{
			// Null is accepted. The setter can replace the type after construction, so readers of
			// the attribute see the last value set.
			m_type = type_;
		}

		/// <summary>
		/// TYpe of to-be-marshalled class
		/// </summary>
		public Type Type
		{
			get { return m_type; }
			set { m_type = value; }
		}
	}
}
