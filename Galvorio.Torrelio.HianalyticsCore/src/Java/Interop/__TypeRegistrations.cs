/*
 * Maps Java class names in five Java packages to managed types, so the Java interop runtime can
 * find the .NET type for a Java object. RegisterPackages gives the runtime the package prefixes
 * together with one lookup delegate for each prefix, paired by array position. On its first call,
 * each delegate builds its package's mapping table and keeps it in a static field. It then passes
 * the table and the requested class name to Lookup, which resolves the mapped managed name through
 * Type.GetType. A class name with no entry yields null.
 */
using System;

namespace Java.Interop {
	internal class __TypeRegistrations {

		/// <summary>
		/// These per-package tables hold "javaName:ManagedName" strings. Each table stays null
		/// until its package's lookup delegate runs for the first time.
		/// </summary>
		static string[] package_com_galvorio_torrelio_analytics_core_crypto_mappings;
		static string[] package_com_galvorio_torrelio_analytics_core_log_mappings;
		static string[] package_com_galvorio_torrelio_analytics_core_storage_mappings;
		static string[] package_com_galvorio_torrelio_analytics_core_transport_mappings;
		static string[] package_com_galvorio_torrelio_analytics_core_transport_net_mappings;

		public static void RegisterPackages ()
		{
			// The prefix array and the delegate array must keep the same length and order, because
			// the fourth prefix, for example, is served by the fourth delegate. A new package
			// needs an entry in both arrays.
			TypeManager.RegisterPackages(
				new string[] {
					"com/galvorio/torrelio/analytics/core/crypto",
					"com/galvorio/torrelio/analytics/core/log",
					"com/galvorio/torrelio/analytics/core/storage",
					"com/galvorio/torrelio/analytics/core/transport",
					"com/galvorio/torrelio/analytics/core/transport/net",
				},
				new Converter<string, Type> [] {
					lookup_com_galvorio_torrelio_analytics_core_crypto_package,
					lookup_com_galvorio_torrelio_analytics_core_log_package,
					lookup_com_galvorio_torrelio_analytics_core_storage_package,
					lookup_com_galvorio_torrelio_analytics_core_transport_package,
					lookup_com_galvorio_torrelio_analytics_core_transport_net_package,
				}
			);
		}

		static Type Lookup (string[] mappings, string javaType)
		{
			// Returns the managed type name mapped to javaType, or null when the class is not
			// listed in the table.
			var managedType = TypeManager.LookupTypeMapping (mappings, javaType);
			if (managedType != null) {
				// The mapped names carry no assembly name, so Type.GetType searches only the
				// calling assembly and the core library, and returns null when the type is not
				// found there.
				return Type.GetType (managedType);
			}
			return null;
		}

		static Type lookup_com_galvorio_torrelio_analytics_core_crypto_package (string klass)
		{
			// The table is built lazily, so its strings are created only when a type from this
			// package is first looked up.
			if (package_com_galvorio_torrelio_analytics_core_crypto_mappings == null) {
				package_com_galvorio_torrelio_analytics_core_crypto_mappings = new string[] {
					"com/galvorio/torrelio/analytics/core/crypto/AesCipher:Galvorio.Torrelio.Analytics.Core.Crypto.AesCipher",
					"com/galvorio/torrelio/analytics/core/crypto/HexUtil:Galvorio.Torrelio.Analytics.Core.Crypto.HexUtil",
					"com/galvorio/torrelio/analytics/core/crypto/PBKDF2encrypt:Galvorio.Torrelio.Analytics.Core.Crypto.PBKDF2encrypt",
					"com/galvorio/torrelio/analytics/core/crypto/RsaCipher:Galvorio.Torrelio.Analytics.Core.Crypto.RsaCipher",
				};
			}
			return Lookup (package_com_galvorio_torrelio_analytics_core_crypto_mappings, klass);
		}

		static Type lookup_com_galvorio_torrelio_analytics_core_log_package (string klass)
		{
			if (package_com_galvorio_torrelio_analytics_core_log_mappings == null) {
				package_com_galvorio_torrelio_analytics_core_log_mappings = new string[] {
					"com/galvorio/torrelio/analytics/core/log/HiLog:Galvorio.Torrelio.Analytics.Core.Log.HiLog",
				};
			}
			return Lookup (package_com_galvorio_torrelio_analytics_core_log_mappings, klass);
		}

		static Type lookup_com_galvorio_torrelio_analytics_core_storage_package (string klass)
		{
			if (package_com_galvorio_torrelio_analytics_core_storage_mappings == null) {
				package_com_galvorio_torrelio_analytics_core_storage_mappings = new string[] {
					"com/galvorio/torrelio/analytics/core/storage/Event:Galvorio.Torrelio.Analytics.Core.Storage.Event",
				};
			}
			return Lookup (package_com_galvorio_torrelio_analytics_core_storage_mappings, klass);
		}

		static Type lookup_com_galvorio_torrelio_analytics_core_transport_package (string klass)
		{
			if (package_com_galvorio_torrelio_analytics_core_transport_mappings == null) {
				package_com_galvorio_torrelio_analytics_core_transport_mappings = new string[] {
					"com/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols:Galvorio.Torrelio.Analytics.Core.Transport.TransportHandlerProtocols",
				};
			}
			return Lookup (package_com_galvorio_torrelio_analytics_core_transport_mappings, klass);
		}

		static Type lookup_com_galvorio_torrelio_analytics_core_transport_net_package (string klass)
		{
			if (package_com_galvorio_torrelio_analytics_core_transport_net_mappings == null) {
				package_com_galvorio_torrelio_analytics_core_transport_net_mappings = new string[] {
					"com/galvorio/torrelio/analytics/core/transport/net/HttpTransportHandler:Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler",
					"com/galvorio/torrelio/analytics/core/transport/net/Response:Galvorio.Torrelio.Analytics.Core.Transport.Net.Response",
				};
			}
			return Lookup (package_com_galvorio_torrelio_analytics_core_transport_net_mappings, klass);
		}
	}
}
