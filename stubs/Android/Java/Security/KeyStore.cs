// Stand-in for Mono.Android's Java.Security.KeyStore: the "AndroidKeyStore" keeps the app's secret
// keys, each in a file under the app's data folder (keystore/<alias>); no other store type exists.
using System.IO;

namespace Java.Security
{
	public partial class KeyStore : Java.Lang.Object
	{
		internal const string AndroidKeyStore = "AndroidKeyStore";

		bool _loaded;

		KeyStore() { }

		internal static string Folder => Path.Combine(Android.App.Application.DataFolder, "keystore");

		public static KeyStore GetInstance(string type)
			=> type == AndroidKeyStore ? new KeyStore() : throw new KeyStoreException(type + " not found");

		public void Load(ILoadStoreParameter param)
		{
			Directory.CreateDirectory(Folder);
			_loaded = true;
		}

		public IKey GetKey(string alias, char[] password)
		{
			if (!_loaded)
			{
				throw new KeyStoreException("Uninitialized keystore");
			}

			var path = Path.Combine(Folder, alias);
			return File.Exists(path) ? new Javax.Crypto.SecretKey(File.ReadAllBytes(path), "AES") : null;
		}

		public bool ContainsAlias(string alias) => File.Exists(Path.Combine(Folder, alias));

		public void DeleteEntry(string alias) => File.Delete(Path.Combine(Folder, alias));

		public partial interface ILoadStoreParameter : Android.Runtime.IJavaObject
		{
		}
	}
}
