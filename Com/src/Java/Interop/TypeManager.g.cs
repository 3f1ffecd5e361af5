using Android.Runtime;

namespace Java.Interop {
	internal class __TypeRegistrations {
		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages(new string[] {}, new System.Converter<string, System.Type>[] {});
		}

		static System.Type? Lookup (string[] mappings, string javaType)
		{
			string? mapping = TypeManager.LookupTypeMapping (mappings, javaType);
			if (mapping == null)
				return null;
			return System.Type.GetType (mapping);
		}
	}
}
