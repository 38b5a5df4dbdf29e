/*
 * Declares an attribute that holds one string, set by the constructor and read or replaced through
 * Groups, and allowed on types, members, events and delegates.
 */
using System;

namespace Aspose.Obfuscator
{
	[AttributeUsage(
		 AttributeTargets.Class
		|AttributeTargets.Constructor
		|AttributeTargets.Delegate
		|AttributeTargets.Enum 
		|AttributeTargets.Event 
		|AttributeTargets.Field
		|AttributeTargets.Method
		|AttributeTargets.Struct 
		|AttributeTargets.Property)]
	public class Watermark : Attribute
	{

		// Methods
		public Watermark(string groups)
		{
			m_value = groups;
		}


		// Properties
		public virtual string Groups
		{
			get { return m_value; }
			set	{ m_value = value; }
		}


		// Fields
		string m_value;
	}
}
