// Stand-in for Mono.Android's Android.OS.Bundle (the older app's members): byte arrays, parcelable arrays; the class loader is kept, nothing is unparcelled.
namespace Android.OS
{
	public partial class Bundle
	{
		public void PutByteArray(string key, byte[] value) => _values[key] = value;

		public byte[] GetByteArray(string key) => Get(key) as byte[];

		public void PutParcelableArray(string key, IParcelable[] value) => _values[key] = value;

		public IParcelable[] GetParcelableArray(string key) => Get(key) as IParcelable[];

		public Java.Lang.ClassLoader ClassLoader { get; private set; }

		public void SetClassLoader(Java.Lang.ClassLoader loader) => ClassLoader = loader;
	}
}
