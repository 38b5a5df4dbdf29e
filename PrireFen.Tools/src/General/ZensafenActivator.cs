/*
 * Creates an object from an assembly name and a type name, given directly or read from XML
 * elements named AssemblyName and Type. The reader is read to its end, so when an element repeats,
 * the last one wins. A missing one raises ActivatorException.
 */
using System;
using System.Xml;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;

namespace PrireFen.Tools.General {
	
	public class ZensafenActivator {
		public static readonly string ASSEMBLY_NAME = "AssemblyName";
		public static readonly string TYPE = "Type";

		public static object CreateInstance(string assemblyName_, string type_) {
			ObjectHandle handle = Activator.CreateInstance(assemblyName_, type_);
			// Activator.CreateInstance returns a handle, and Unwrap gives the object itself.
			return handle.Unwrap();
		}

		public static object CreateInstance(XmlReader reader_) {
			string assemblyName = null;
			string type = null;
			while (reader_.Read()) {
				if (reader_.NodeType == XmlNodeType.Element) {
					if (reader_.LocalName == ASSEMBLY_NAME) {
						assemblyName = reader_.ReadString();
					} else if (reader_.LocalName == TYPE) {
						type = reader_.ReadString();
					}
				}
			}

			if (assemblyName == null) {
				throw new ActivatorException("Assembly name is not specified. Cannot construct the instance.");
			}
			if (type == null) {
				throw new ActivatorException("Type is not specified. Cannot construct the instance.");
			}

			return CreateInstance(assemblyName, type);
		}
	}
}
