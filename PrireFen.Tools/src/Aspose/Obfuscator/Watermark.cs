/*
 * Attribute that holds a single string, set by the constructor and read or replaced through
 * property a.
 */
#region Base Class Declarations

using System;
#endregion

namespace Aspose.Obfuscator
{
	// Watermark class
	public class Watermark : System.Attribute
	{
		private string text;
		public Watermark(string value)
		{
			text = value;
		}
		
		public virtual string  a
		{
			
			get
			{
				return text;
			}
			
			set
			{
				text = value;
			}
		}
	}
}
