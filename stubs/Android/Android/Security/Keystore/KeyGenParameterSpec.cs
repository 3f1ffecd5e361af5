// Stand-in for Mono.Android's Android.Security.Keystore.KeyGenParameterSpec: what key to make under which alias.
namespace Android.Security.Keystore
{
	public sealed partial class KeyGenParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
	{
		KeyGenParameterSpec(Builder builder)
		{
			KeystoreAlias = builder.Alias;
			Purposes = builder.Purposes;
			KeySize = builder.Size;
			BlockModes = builder.Modes;
			EncryptionPaddings = builder.Paddings;
			IsRandomizedEncryptionRequired = builder.Randomized;
		}

		public string KeystoreAlias { get; }
		public KeyStorePurpose Purposes { get; }
		public int KeySize { get; }
		public string[] BlockModes { get; }
		public string[] EncryptionPaddings { get; }
		public bool IsRandomizedEncryptionRequired { get; }

		public sealed partial class Builder : Java.Lang.Object
		{
			public Builder(string keystoreAlias, KeyStorePurpose purposes)
			{
				Alias = keystoreAlias;
				Purposes = purposes;
			}

			internal string Alias { get; }
			internal KeyStorePurpose Purposes { get; }
			internal int Size { get; private set; } = -1;
			internal string[] Modes { get; private set; } = new string[0];
			internal string[] Paddings { get; private set; } = new string[0];
			internal bool Randomized { get; private set; } = true;

			public Builder SetKeySize(int keySize) { Size = keySize; return this; }
			public Builder SetBlockModes(params string[] blockModes) { Modes = blockModes; return this; }
			public Builder SetEncryptionPaddings(params string[] paddings) { Paddings = paddings; return this; }
			public Builder SetRandomizedEncryptionRequired(bool required) { Randomized = required; return this; }
			public KeyGenParameterSpec Build() => new KeyGenParameterSpec(this);
		}
	}
}
