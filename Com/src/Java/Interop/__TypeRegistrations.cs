/*
 * Registers an empty list of Java packages and converters with TypeManager; Lookup maps a Java
 * type name through mappings to a loaded Type, or null.
 */
using System;
using Android.Runtime;

namespace Java.Interop {

	internal class __TypeRegistrations {

		public static void RegisterPackages ()
		{
			global::Java.Interop.TypeManager.RegisterPackages (
				new string [] {
				},
				new Converter<string, Type> [] {
				});
		}

		static Type? Lookup (string[] mappings, string javaType)
		{
			var t = global::Java.Interop.TypeManager.LookupTypeMapping (mappings, javaType);
			return t == null ? null : Type.GetType (t);
		}
	}
}
