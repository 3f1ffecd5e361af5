// Stand-in for Mono.Android's Android.OS.Bundle (the older app's members): byte arrays.
namespace Android.OS
{
	public partial class Bundle
	{
		public void PutByteArray(string key, byte[] value) => _values[key] = value;

		public byte[] GetByteArray(string key) => Get(key) as byte[];
	}
}
