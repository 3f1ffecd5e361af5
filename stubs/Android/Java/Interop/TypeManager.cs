// Stand-in for Mono.Android's Java.Interop.TypeManager: the Java packages an assembly's bindings register
// with the lookup that names the managed type of each Java type, and the "java/Name:Managed.Name" table
// search those lookups use.
using System;
using System.Collections.Generic;

namespace Java.Interop
{
	public static class TypeManager
	{
		static readonly Dictionary<string, Converter<string, Type>> Packages = new Dictionary<string, Converter<string, Type>>();

		public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
		{
			lock (Packages)
			{
				for (var i = 0; i < packages.Length; i++)
				{
					Packages[packages[i]] = lookups[i];
				}
			}
		}

		/// <summary>The managed type name that the table gives for the Java type, or null.</summary>
		public static string LookupTypeMapping(string[] mappings, string javaType)
		{
			var prefix = javaType + ":";
			foreach (var mapping in mappings)
			{
				if (mapping.StartsWith(prefix, StringComparison.Ordinal))
				{
					return mapping.Substring(prefix.Length);
				}
			}

			return null;
		}
	}
}
