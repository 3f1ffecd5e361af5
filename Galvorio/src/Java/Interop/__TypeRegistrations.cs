/*
 * Tells the runtime's type manager how to map Java class names in two packages to managed types.
 * RegisterPackages pairs each package prefix with a lookup function. Each lookup function builds
 * its package's table of "java/name:Managed.Name" entries on first use and resolves a class
 * through it. Lookup turns the matched managed name into a Type, or returns null.
 */
using Java.Interop;
using System;

namespace Java.Interop {
	internal class __TypeRegistrations {

		static string [] package_com_galvorio_agconnect_common_api_mappings;
		static string [] package_com_galvorio_agconnect_credential_mappings;
		/// <summary>
		/// The two arrays are paired by index, so a package prefix and its lookup function must
		/// stay at the same position.
		/// </summary>
		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
				new[]{
					"com/galvorio/agconnect/common/api",
					"com/galvorio/agconnect/credential"
				},
				new Converter<string, Type> [] {
					lookup_com_galvorio_agconnect_common_api_package,
					lookup_com_galvorio_agconnect_credential_package
				}
			);
		}

		/// <summary>
		/// Returns null when the Java name has no entry, or when Type.GetType cannot load the
		/// managed name it maps to.
		/// </summary>
		static Type Lookup( string [] mappings, string javaType )
		{
			var managedType   = TypeManager.LookupTypeMapping (mappings, javaType);
			return managedType == null ? null : Type.GetType (managedType);
		}

		static Type lookup_com_galvorio_agconnect_common_api_package (string klass)
		{
			// Builds the table on the first lookup for this package and reuses it afterwards;
			// nested classes use $ in the Java name and / in the managed name, as in
			// BackendService$Options.
			if (package_com_galvorio_agconnect_common_api_mappings == null) {
				package_com_galvorio_agconnect_common_api_mappings = new string[]{
					"com/galvorio/agconnect/common/api/AgcCrypto:Galvorio.Agconnect.Common.Api.AgcCrypto",
					"com/galvorio/agconnect/common/api/Backend:Galvorio.Agconnect.Common.Api.Backend",
					"com/galvorio/agconnect/common/api/BackendService:Galvorio.Agconnect.Common.Api.BackendService",
					"com/galvorio/agconnect/common/api/BackendService$AccessTokenType:Galvorio.Agconnect.Common.Api.BackendService/AccessTokenType",
					"com/galvorio/agconnect/common/api/BackendService$Options:Galvorio.Agconnect.Common.Api.BackendService/Options",
					"com/galvorio/agconnect/common/api/BackendService$Options$Builder:Galvorio.Agconnect.Common.Api.BackendService/Options/Builder",
					"com/galvorio/agconnect/common/api/BaseRequest:Galvorio.Agconnect.Common.Api.BaseRequest",
					"com/galvorio/agconnect/common/api/BaseResponse:Galvorio.Agconnect.Common.Api.BaseResponse",
					"com/galvorio/agconnect/common/api/Client:Galvorio.Agconnect.Common.Api.Client",
					"com/galvorio/agconnect/common/api/HaConnector:Galvorio.Agconnect.Common.Api.HaConnector",
					"com/galvorio/agconnect/common/api/Logger:Galvorio.Agconnect.Common.Api.Logger",
					"com/galvorio/agconnect/common/api/RandomWrapper:Galvorio.Agconnect.Common.Api.RandomWrapper",
					"com/galvorio/agconnect/common/api/RequestThrottle:Galvorio.Agconnect.Common.Api.RequestThrottle",
					"com/galvorio/agconnect/common/api/RequestThrottle$Throttle:Galvorio.Agconnect.Common.Api.RequestThrottle/Throttle",
					"com/galvorio/agconnect/common/api/SHAWrapper:Galvorio.Agconnect.Common.Api.SHAWrapper",
				};
			}
			// Resolves the requested Java class name against this package's table.
			return Lookup (package_com_galvorio_agconnect_common_api_mappings, klass);
		}

		static Type lookup_com_galvorio_agconnect_credential_package (string klass)
		{
			// Same lazy table for the credential package; it lists only BuildConfig and
			// CredentialServiceRegistrar, so other Java classes in the package resolve to null
			// here.
			if (package_com_galvorio_agconnect_credential_mappings == null) {
				package_com_galvorio_agconnect_credential_mappings = new string[]{
					"com/galvorio/agconnect/credential/BuildConfig:Galvorio.Agconnect.Credential.BuildConfig",
					"com/galvorio/agconnect/credential/CredentialServiceRegistrar:Galvorio.Agconnect.Credential.CredentialServiceRegistrar",
				};
			}
			// Resolves the Java class name against the credential table.
			return Lookup (package_com_galvorio_agconnect_credential_mappings, klass);
		}
	}
}
