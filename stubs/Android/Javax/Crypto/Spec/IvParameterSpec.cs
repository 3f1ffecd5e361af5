// Stand-in for Mono.Android's Javax.Crypto.Spec.IvParameterSpec.
namespace Javax.Crypto.Spec
{
	public partial class IvParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
	{
		readonly byte[] _iv;

		public IvParameterSpec(byte[] iv) { _iv = (byte[])iv.Clone(); }

		public byte[] GetIV() => (byte[])_iv.Clone();
	}
}
