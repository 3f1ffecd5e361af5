// Stand-in for Mono.Android's Javax.Crypto.Spec.GCMParameterSpec: tag length in bits and the IV.
namespace Javax.Crypto.Spec
{
	public partial class GCMParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
	{
		readonly byte[] _iv;

		public GCMParameterSpec(int tLen, byte[] src)
		{
			TLen = tLen;
			_iv = (byte[])src.Clone();
		}

		public int TLen { get; }
		public byte[] GetIV() => (byte[])_iv.Clone();
	}
}
