/*
 * Converts between enum values and member names by reflection. One direction scans the value's
 * public fields for one whose value equals the argument and returns its name, with the type name
 * and a dot in front if asked. The other returns the value of the public field with exactly the
 * given name. No match raises ArgumentException.
 */
using System;

using PrireFen.Tools.Helper;
using PrireFen.Tools.Basic;
using PrireFen.Tools.Container;

namespace PrireFen.Tools.General {
	public class EnumConverter {
		public static string Convert(object o_) {
			return Convert(o_, false);
		}

		public static string Convert(object o_, bool giveFullName_) {
			foreach(System.Reflection.MemberInfo mi in o_.GetType().GetMembers()) {
				if (mi.MemberType == System.Reflection.MemberTypes.Field) {
					System.Reflection.FieldInfo fi = (System.Reflection.FieldInfo) mi;
					if (o_.Equals(fi.GetValue(o_))) {
						if (giveFullName_) {
							return o_.GetType()+"."+mi.Name;
						}
						return mi.Name;
					}
				}
			}
			throw new ArgumentException(string.Format("Can't convert {0} to string", o_), "o_");
		}

		public static object Convert(Type type_, string val_) {
			foreach(System.Reflection.FieldInfo fi in type_.GetFields()) {
				if (fi.Name == val_) {
					// GetValue(null) reads a static field, and enum members are static fields; the
					// name comparison is case-sensitive.
					return fi.GetValue(null);
				}
			}
			throw new ArgumentException(string.Format("Can't convert string {0} to {1}", val_, type_), "val_");
		}
	}
}
