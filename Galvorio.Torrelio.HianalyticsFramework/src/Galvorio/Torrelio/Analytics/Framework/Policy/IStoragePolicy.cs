/*
 * Binds a Java policy interface with two overloads of decide, both returning bool. They take a
 * nested policy-type value and a string, and the second overload adds a long.
 */
using System;
using Android.Runtime;
using Java.Lang;

namespace Galvorio.Torrelio.Analytics.Framework.Policy
{
	[Register("com/galvorio/torrelio/analytics/framework/policy/IStoragePolicy", "", "Galvorio.Torrelio.Analytics.Framework.Policy.IStoragePolicyInvoker")]
	public interface IStoragePolicy : IJavaObject
	{
		/// <summary>
		/// The $PolicyType in the signature is a nested Java type, flattened here to
		/// StoragePolicyPolicyType, and the trailing Z is a boolean result.
		/// </summary>
		[Register("decide", "(Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;Ljava/lang/String;)Z", "GetDecide_Lcom_galvorio_torrelio_analytics_framework_policy_IStoragePolicy_PolicyType_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Policy.IStoragePolicyInvoker, Galvorio.Torrelio.HianalyticsFramework")]
		bool Decide(StoragePolicyPolicyType p0, string p1);

		/// <summary>
		/// It shares the Java name decide with the overload above, and the trailing J (long)
		/// parameter in the JNI signature is what tells them apart.
		/// </summary>
		[Register("decide", "(Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;Ljava/lang/String;J)Z", "GetDecide_Lcom_galvorio_torrelio_analytics_framework_policy_IStoragePolicy_PolicyType_Ljava_lang_String_JHandler:Galvorio.Torrelio.Analytics.Framework.Policy.IStoragePolicyInvoker, Galvorio.Torrelio.HianalyticsFramework")]
		bool Decide(StoragePolicyPolicyType p0, string p1, long p2);
	}
}
