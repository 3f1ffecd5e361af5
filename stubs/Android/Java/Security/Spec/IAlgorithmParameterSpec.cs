// Stand-in for Mono.Android's Java.Security.Spec.IAlgorithmParameterSpec.
namespace Java.Security.Spec
{
	public partial interface IAlgorithmParameterSpec : Android.Runtime.IJavaObject
	{
	}
}
