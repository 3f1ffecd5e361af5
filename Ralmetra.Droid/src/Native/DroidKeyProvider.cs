/*
 * Keeps a randomly generated access key on disk, encrypted with an AES/GCM key held in the Android
 * keystore, and hands out its Sha512 form. GenerateNewKey makes a new GUID string, encrypts it
 * through Encrypt and writes it to a file in the private conf directory. ReadAccessKey later reads
 * that file, runs Decrypt and hashes the recovered string the same way, so both paths yield equal
 * bytes. Encrypt and Decrypt share GetKey, which reuses or creates the keystore entry under Alias.
 * The nested Configuration class must be initialized before the file path is read, which the
 * constructor ensures.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Security.Keystore;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Mobile.Db.DataAccess;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Native
{
    public class DroidKeyProvider : IKeyProvider, IKindleKeyProvider
    {
        /// <summary>
        /// Tag length in bits for GCMParameterSpec; 128 bits adds 16 bytes to every ciphertext.
        /// </summary>
        private const int LengthOfAuthenticationTag = 128;
        private const string ConfigDirectory = "conf";
        private const string AndroidKeyStore = "AndroidKeyStore";
        private const string CipherTransformationSymmetric = "AES/GCM/NoPadding";
        /// <summary>
        /// Size in bytes of the IV that Encrypt puts at the start of the output and Decrypt reads
        /// back; both must agree or stored files become unreadable.
        /// </summary>
        private const int InitializationVectorLen = 12;
        
        /// <summary>
        /// Keystore alias: package com.example.app gives com.example.app.store. Changing it leaves
        /// the existing key behind, so files written earlier no longer decrypt.
        /// </summary>
        private static readonly string Alias = string.Concat(Application.Context.PackageName, ".store");
        private static readonly object InitLock = new object();
        private readonly Option<KeyStore> _keyStore;

        public DroidKeyProvider()
        {
            this.LogDebug("Ctor started");

            // Init repeats this check inside its lock, so a second instance racing here only logs
            // and returns.
            if (!Configuration.IsInitialized)
                Configuration.Init(Application.Context);
            
            this.LogDebug("Loading store");
            // SomeNotNull gives None if GetInstance returns null, and GetKey then throws with "Not
            // initialized KeyStore". The AndroidKeyStore provider is loaded with a null parameter
            // because it reads no stream.
            Option<KeyStore> store = KeyStore.GetInstance(AndroidKeyStore).SomeNotNull();
            store.MatchSome(s => s.Load(null));

            _keyStore = store;
            this.LogDebug("Ctor ended");
        }

        /// <summary>
        /// Klucz dostępu.
        /// </summary>
        public Option<byte[]> ProvideKey(bool reportRead = false) => ReadAccessKey();

        Option<byte[]> ReadAccessKey()
        {
            // No file means no key was ever generated, which yields None. A file that exists but
            // fails to decrypt yields Some of an empty array instead, so callers can tell the two
            // cases apart.
            if (!File.Exists(Configuration.AccessKeyPath))
                return Option.None<byte[]>();

            this.LogDebug("ReadAccessKey read key");
            byte[] buffer = File.ReadAllBytes(Configuration.AccessKeyPath);
            Option<string> decryptedKey;
            try
            {
                // Decrypt may throw, for example on a tag mismatch after the keystore key has
                // changed. Catching here turns that into the empty-key result.
                decryptedKey = Decrypt(buffer);
            }
            catch (Exception e)
            {
                this.LogError("ReadAccessKey - decrypt failed", e);
                decryptedKey = Option.None<string>();
            }

            return decryptedKey.Match<byte[]>(
                key => key.Sha512(),
                () =>
                {
                    this.LogError("Unable to read access key");
                    return Enumerable.Empty<byte>().ToArray();
                })
                .Some();
        }

        public byte[] GenerateNewKey()
        {
            this.LogDebug("GenerateNewKey create key");
            // Guid.ToString gives 36 characters, so the file holds 12 IV bytes plus 36 + 16
            // ciphertext and tag bytes, 64 in total. Any existing file is overwritten.
            string uid = Guid.NewGuid().ToString();
            byte[] encrypted = Encrypt(uid);
            File.WriteAllBytes(Configuration.AccessKeyPath, encrypted);

            // Hashing the plain GUID here matches what ReadAccessKey later computes from the
            // decrypted file, so callers get the same key now and afterwards.
            return uid.Sha512();
        }

        ISecretKey GetKey()
        {
            KeyStore store = _keyStore.ValueOrFailure("Not initialized KeyStore");
            // Null when no entry exists under Alias yet. A non-null key is cast to ISecretKey,
            // which assumes the entry holds a symmetric key.
            IKey? existingKey = store.GetKey(Alias, null);

            if (existingKey != null)
            {
                return existingKey.JavaCast<ISecretKey>()!;
            }

            var keyGen = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, AndroidKeyStore);

            // Generating through the AndroidKeyStore provider stores the key under Alias, so later
            // GetKey calls find it. Randomized encryption is turned off so that Encrypt may pass
            // its own IV.
            var builder = new KeyGenParameterSpec.Builder(Alias, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                .SetBlockModes(KeyProperties.BlockModeGcm)
                .SetEncryptionPaddings(KeyProperties.EncryptionPaddingNone)
                .SetRandomizedEncryptionRequired(false);
            try
            {
                keyGen.Init(builder.Build());
            }
            catch(Exception e)
            {
                this.LogError("GetKey - unable to init key generator", e);
                throw;
            }
            return keyGen.GenerateKey()!;
        }

        internal byte[] Encrypt(string data)
        {
            this.LogDebug("Trying to encrypt");
            
            ISecretKey key = GetKey();
            // A fresh random IV on each call; GCM needs a distinct IV for every encryption under
            // one key.
            byte[] initializationVector = new byte[InitializationVectorLen];
            var random = new SecureRandom();
            random.NextBytes(initializationVector);
            
            Cipher cipher;
            try
            {
                cipher = Cipher.GetInstance(CipherTransformationSymmetric)!;
                this.LogDebug("Trying to init cipher");
                cipher.Init(CipherMode.EncryptMode, key, new GCMParameterSpec(LengthOfAuthenticationTag, initializationVector));
            }
            catch (Java.Security.InvalidAlgorithmParameterException e)
            {
                this.LogError($"Encrypt - Init failed {e}");
                cipher = Cipher.GetInstance(CipherTransformationSymmetric)!;
                cipher.Init(CipherMode.EncryptMode, key, new IvParameterSpec(initializationVector));
            }
            catch (Java.Security.GeneralSecurityException e)
            {
                // InvalidAlgorithmParameterException derives from GeneralSecurityException, so C#
                // requires the narrower catch above to stay before this one.
                this.LogReport(e, "Encrypt - Init failed. GeneralSecurityException");
                throw;
            }
            catch (Exception e)
            {
                this.LogError($"Encrypt - Init failed {e}");
                throw;
            }

            byte[] input = Encoding.UTF8.GetBytes(data);
            this.LogDebug("Data decrypted");
            byte[] encryptedBytes = cipher.DoFinal(input);


            // The output is the IV followed by the ciphertext, with the GCM tag at its end. This
            // is the layout Decrypt expects.
            var buffer = new byte[initializationVector.Length + encryptedBytes.Length];
            Buffer.BlockCopy(initializationVector, 0, buffer, 0, initializationVector.Length);
            Buffer.BlockCopy(encryptedBytes, 0, buffer, initializationVector.Length, encryptedBytes.Length);

            return buffer;
        }

        internal Option<string> Decrypt(byte[] data)
        {
            // Anything shorter cannot hold the IV. None here becomes the empty-key result in
            // ReadAccessKey.
            if (data.Length < InitializationVectorLen)
                return Option.None<string>();
            
            ISecretKey key = GetKey();
            
            // buffer contains encrypted data and first InitializationVectorLen bytes is an initialization vector
            var initializationVector = new byte[InitializationVectorLen];
            Buffer.BlockCopy(data, 0, initializationVector, 0, InitializationVectorLen);
            Cipher cipher;
            
            try
            {
                cipher = Cipher.GetInstance(CipherTransformationSymmetric)!;
                cipher.Init(CipherMode.DecryptMode, key, new GCMParameterSpec(LengthOfAuthenticationTag, initializationVector));
            }
            catch (Java.Security.InvalidAlgorithmParameterException e)
            {
                this.LogWarning("Decrypt - Init failed", e);
                cipher = Cipher.GetInstance(CipherTransformationSymmetric)!;
                cipher.Init(CipherMode.DecryptMode, key, new IvParameterSpec(initializationVector));
            }
            
            // The ciphertext and tag follow the IV: a 64-byte file gives 52 bytes, which decrypt
            // to the 36-byte GUID string. DoFinal also checks the tag, and a mismatch throws to
            // the caller.
            int bufferToDecryptCount = data.Length - InitializationVectorLen;
            byte[] decryptedBuffer = cipher.DoFinal(data, InitializationVectorLen, bufferToDecryptCount);
            string decrypted = Encoding.UTF8.GetString(decryptedBuffer);

            return decrypted.Some();
        }

        static class Configuration
        {
            private const string AccessKey =
                "EB56219B190FCE254A1C01BA3D4B708DCCFA08B4B0A6AA03D519B7B8C70CF236.conf";

            static string _tag = $"{nameof(DroidKeyProvider)}.{nameof(Configuration)}";

            private static string? _confPath;

            internal static string AccessKeyPath
            {
                // _confPath is set only by Init, so Init must run before this is read; otherwise
                // Path.Combine receives null and throws.
                get { return Path.Combine(_confPath!, AccessKey); }
            }

            internal static volatile bool IsInitialized;

            public static void Init(Context context)
            {
                _tag.LogDebug("Init");

                // InitLock serializes concurrent Init calls, and the check inside it makes every
                // later call return early.
                lock (InitLock)
                {
                    if (IsInitialized)
                    {
                        _tag.LogDebug("Already initialized");
                        return;
                    }

                    _tag.LogDebug("Initialized");
                    IsInitialized = true;
                    _confPath = context.GetDir(ConfigDirectory, FileCreationMode.Private)!.AbsolutePath;

                    if (Directory.Exists(_confPath))
                        return;

                    // A failure here is only logged, so the first file access under AccessKeyPath
                    // fails instead.
                    try
                    {
                        _tag.LogDebug("Create conf directory");
                        Directory.CreateDirectory(_confPath);
                    }
                    catch (Exception e)
                    {
                        _tag.LogError("Unable to create conf directory", e);
                    }
                }
            }
        }
    }
}
