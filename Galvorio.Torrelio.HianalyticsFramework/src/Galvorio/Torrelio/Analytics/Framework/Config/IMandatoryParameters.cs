/*
 * Binds a Java interface of read-only values: strings, a cipher type, a transport protocol type,
 * two flags and a raw key byte array. Each Java getter is exposed as a managed property, except
 * the byte-array getter, which stays a method. Every member carries a JNI name and signature plus
 * a connector string naming a handler on the invoker type, which lets a managed implementation
 * receive calls from Java.
 */
using System;
using Android.Runtime;
using Galvorio.Torrelio.Analytics.Core.Transport;

namespace Galvorio.Torrelio.Analytics.Framework.Config
{
	[Register("com/galvorio/torrelio/analytics/framework/config/IMandatoryParameters", "", "Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker")]
	public interface IMandatoryParameters : IJavaObject
	{
		/// <summary>
		/// Java getters named getX are surfaced as property X with only a get accessor, so
		/// implementers supply values but callers cannot set them here.
		/// </summary>
		string AppVer {
			[Register("getAppVer", "()Ljava/lang/String;", "GetGetAppVerHandler:Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker, Galvorio.Torrelio.HianalyticsFramework")]
			get;
		}
		string CaCertificatePath {
			[Register("getCaCertificatePath", "()Ljava/lang/String;", "GetGetCaCertificatePathHandler:Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker, Galvorio.Torrelio.HianalyticsFramework")]
			get;
		}
		/// <summary>
		/// Its JNI type lives in the same config package as this interface.
		/// </summary>
		CipherType CipherType {
			[Register("getCipherType", "()Lcom/galvorio/torrelio/analytics/framework/config/CipherType;", "GetGetCipherTypeHandler:Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker, Galvorio.Torrelio.HianalyticsFramework")]
			get;
		}
		string LoadWorkKey {
			[Register("getLoadWorkKey", "()Ljava/lang/String;", "GetGetLoadWorkKeyHandler:Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker, Galvorio.Torrelio.HianalyticsFramework")]
			get;
		}
		string Model {
			[Register("getModel", "()Ljava/lang/String;", "GetGetModelHandler:Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker, Galvorio.Torrelio.HianalyticsFramework")]
			get;
		}
		/// <summary>
		/// The $ in ITransportHandler$Protocols marks a nested Java type, which the managed name
		/// flattens to TransportHandlerProtocols.
		/// </summary>
		TransportHandlerProtocols Protocols {
			[Register("getProtocols", "()Lcom/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols;", "GetGetProtocolsHandler:Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker, Galvorio.Torrelio.HianalyticsFramework")]
			get;
		}
		string PubKeyVersion {
			[Register("getPubKeyVersion", "()Ljava/lang/String;", "GetGetPubKeyVersionHandler:Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker, Galvorio.Torrelio.HianalyticsFramework")]
			get;
		}
		/// <summary>
		/// Signature ()[B takes no arguments and returns a Java byte array, surfaced as byte[]
		/// through a method rather than a property.
		/// </summary>
		[Register("getRsaPublicKey", "()[B", "GetGetRsaPublicKeyHandler:Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker, Galvorio.Torrelio.HianalyticsFramework")]
		byte[] GetRsaPublicKey();
		/// <summary>
		/// Java boolean getters prefixed with is map to bool properties, and Z in their signatures
		/// is the JNI code for boolean.
		/// </summary>
		bool IsGCMParameterSpec {
			[Register("isGCMParameterSpec", "()Z", "GetIsGCMParameterSpecHandler:Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker, Galvorio.Torrelio.HianalyticsFramework")]
			get;
		}
		bool IsHighCipher {
			[Register("isHighCipher", "()Z", "GetIsHighCipherHandler:Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParametersInvoker, Galvorio.Torrelio.HianalyticsFramework")]
			get;
		}
	}
}
