// Stand-in for Mono.Android's Java.Security.IKey: a key's algorithm and bytes.
namespace Java.Security
{
	public partial interface IKey : Android.Runtime.IJavaObject
	{
		string Algorithm { get; }
		string Format { get; }
		byte[] GetEncoded();
	}
}
