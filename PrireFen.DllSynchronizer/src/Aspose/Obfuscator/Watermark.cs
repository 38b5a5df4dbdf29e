/*
 * Declares a custom attribute that stores a single string, given to its constructor and readable
 * or replaceable through Name.
 */
using System;

namespace Aspose.Obfuscator
{
    /// <summary>
    /// Obfuscator watermark.
    /// </summary>
    public class Watermark : System.Attribute
    {
        public Watermark(string value)
        {
            name = value;
        }

        private string name;
        public virtual string Name
        {
            get { return name;}
            set { name = value; }
        }

    }
}
