/*
 * Maps Java class names in three framework packages to managed binding types. RegisterPackages
 * gives TypeManager the package names paired with lookup functions. When the runtime meets a Java
 * class in one of those packages, it calls the matching function. That function builds its
 * "javaName:managedName" array on first use and passes it to Lookup.
 */
using System;
using Android.Runtime;

namespace Java.Interop {

	internal class __TypeRegistrations {

		public static void RegisterPackages ()
		{
			// The two arrays pair by position, so the first package name goes with the first
			// converter; reordering one without the other misroutes lookups.
			TypeManager.RegisterPackages (
					new string[]{"com/galvorio/torrelio/analytics/framework/config","com/galvorio/torrelio/analytics/framework","com/galvorio/torrelio/analytics/framework/policy"},
					new global::System.Converter<string, global::System.Type> [] {
							lookup_com_galvorio_torrelio_analytics_framework_config_package ,
							lookup_com_galvorio_torrelio_analytics_framework_package ,
							lookup_com_galvorio_torrelio_analytics_framework_policy_package ,
					});
		}

		/// <summary>
		/// Returns null when no entry matches javaType. Otherwise it loads the managed name with
		/// Type.GetType, which itself returns null if that type cannot be found.
		/// </summary>
		static global::System.Type Lookup (string[] mappings, string javaType)
		{
			var type  = TypeManager.LookupTypeMapping (mappings, javaType);
			if (type == null)
				return null;
			return global::System.Type.GetType (type);
		}

		static string[] package_com_galvorio_torrelio_analytics_framework_config_mappings;
		static global::System.Type lookup_com_galvorio_torrelio_analytics_framework_config_package (string klass)
		{
			// The mapping array is created only on the first lookup for this package and reused
			// after that.
			if (package_com_galvorio_torrelio_analytics_framework_config_mappings == null) {
				package_com_galvorio_torrelio_analytics_framework_config_mappings = new string [] {
					"com/galvorio/torrelio/analytics/framework/config/CipherType:Galvorio.Torrelio.Analytics.Framework.Config.CipherType",
				};
			}
			return Lookup (package_com_galvorio_torrelio_analytics_framework_config_mappings, klass);
		}

		static string[] package_com_galvorio_torrelio_analytics_framework_mappings;
		/// <summary>
		/// Lookup for the framework package. Its single entry maps the nested Java class
		/// HAFrameworkInstance$Builder, written with a dollar sign, to the managed builder.
		/// </summary>
		static global::System.Type lookup_com_galvorio_torrelio_analytics_framework_package (string klass)
		{
			if (package_com_galvorio_torrelio_analytics_framework_mappings == null) {
				package_com_galvorio_torrelio_analytics_framework_mappings = new string [] {
					"com/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder:Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder",
				};
			}
			return Lookup (package_com_galvorio_torrelio_analytics_framework_mappings, klass);
		}

		static string[] package_com_galvorio_torrelio_analytics_framework_policy_mappings;
		static global::System.Type lookup_com_galvorio_torrelio_analytics_framework_policy_package (string klass)
		{
			if (package_com_galvorio_torrelio_analytics_framework_policy_mappings == null) {
				// Maps the nested Java type PolicyType inside IStoragePolicy to a flattened
				// managed name.
				package_com_galvorio_torrelio_analytics_framework_policy_mappings = new string [] {
					"com/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType:Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType",
				};
			}
			return Lookup (package_com_galvorio_torrelio_analytics_framework_policy_mappings, klass);
		}
	}
}
