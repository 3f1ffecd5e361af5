/*
 * Encrypts and decrypts strings and byte arrays with AES in CBC mode, deriving both key and IV
 * from machine identifiers that subclasses supply, and hands out one of those identifiers as the
 * HMAC key. Subclasses implement the three serial hooks. Each hook's result, including null, is
 * cached after its first completed call. Every encrypt or decrypt builds a fresh RijndaelManaged
 * and runs SetupAes, so the same volume serial (or OS serial as fallback) yields the same key and
 * IV each time. Data written on one machine reads back only where the same identifiers are
 * reported.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ralmetra.Kindle.Utils.Client.Extensions;

namespace Ralmetra.Kindle.Common.Db
{
    public abstract class AbstractAesSecurity : IDbSecurity
    {
        /// <summary>
        /// Each cached serial has its own lock, so the three caches are guarded independently; the
        /// provider call itself runs outside any lock.
        /// </summary>
        private readonly object ideLock = new object(), volumeLock = new object(), osLock = new object();

        /// <summary>
        /// The flag is kept apart from the value so that a null serial also counts as cached and
        /// its provider is not called again.
        /// </summary>
        private bool ideIsCached;
        private byte[] cachedIde;

        private bool volumeLockIsCached;
        private byte[] cachedVolume;

        private bool osIsCached;
        private byte[] cachedOs;

        /// <summary>
        /// Hooks may return null, which triggers the OS-serial fallbacks below; an exception from
        /// the volume hook is turned into null by GetVolumeSerial.
        /// </summary>
        protected abstract byte[] GetIdeSerialInternal();
        protected abstract byte[] GetVolumeSerialInternal();
        protected abstract byte[] GetOsSerialInternal();

        byte[] IDbSecurity.GetUnlimitedHmacKey()
        {
            // Falls back only when the IDE serial is null; an empty array is returned as is.
            return GetIdeSerial() ?? GetOsSerial();
        }

        private void SetupAes(RijndaelManaged encryption)
        {
            encryption.BlockSize = 128;
            encryption.Mode = CipherMode.CBC;

            // A null volume serial, including one caused by a provider exception, falls back to
            // the OS serial; an empty volume array does not fall back and is rejected just below.
            var encryptionSalt = GetVolumeSerial() ?? GetOsSerial();
            if (encryptionSalt == null || encryptionSalt.Length == 0)
                throw new Exception("encryptionSalt is empty, can't setup AES");

            // Rfc2898DeriveBytes rejects salts shorter than 8 bytes, so the salt is padded by
            // repeating its first byte, e.g. {A,B,C} becomes {A,B,C,A,A,A,A,A}.
            if (encryptionSalt.Length < 8)
            {
                while (encryptionSalt.Length < 8)
                {
                    encryptionSalt = encryptionSalt.Concat(encryptionSalt.Take(1)).ToArray();
                }
            }

            // The password is the Base64 text of the salt and the PBKDF2 salt is the same bytes
            // reversed, run for 10 iterations.
            var encryptionSalt64 = Convert.ToBase64String(encryptionSalt);
            var encryptionSaltReverse = encryptionSalt.Reverse().ToArray();
            using (var key = new Rfc2898DeriveBytes(encryptionSalt64, encryptionSaltReverse, 10))
            {
                // Successive GetBytes calls return consecutive output, so the key is the first 16
                // bytes (AES-128) and the IV the next 16; swapping the calls changes both.
                encryption.Key = key.GetBytes(16);
                encryption.IV = key.GetBytes(16);
            }
        }

        private byte[] EncryptToBytes(byte[] data)
        {
            using (var rijndaelManaged = new RijndaelManaged())
            {
                SetupAes(rijndaelManaged);
                // Create an encryptor to perform the stream transform.
                using (var encryptor = rijndaelManaged.CreateEncryptor())
                {
                    // TransformFinalBlock pads the input (PKCS7 by default), so output is a whole
                    // number of 16-byte blocks; a 20-byte input gives 32 bytes.
                    var output = encryptor.TransformFinalBlock(data, 0, data.Length);
                    return output;
                }
            }
        }

        private byte[] DecryptBytes(byte[] input)
        {
            using (var encryption = new RijndaelManaged())
            {
                SetupAes(encryption);
                using (var decryptor = encryption.CreateDecryptor())
                {
                    // With a different key or IV the padding check usually fails here with a
                    // CryptographicException instead of returning garbage.
                    var intermediate = decryptor.TransformFinalBlock(input, 0, input.Length);
                    return intermediate;
                }
            }
        }

        string IDbSecurity.Encrypt(string data)
        {
            // Whitespace-only text is rejected too, with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(data))
                throw new ArgumentNullException(nameof(data));

            var src = Encoding.UTF8.GetBytes(data);
            var intermediate = EncryptToBytes(src);
            var b64 = Convert.ToBase64String(intermediate);
            return b64;
        }

        string IDbSecurity.DecryptPassword(string base64)
        {
            if (string.IsNullOrWhiteSpace(base64))
                throw new ArgumentNullException(nameof(base64));

            // Throws FormatException when the text is not valid Base64, before any decryption.
            var src = Convert.FromBase64String(base64);
            var intermediate = DecryptBytes(src);
            var str = Encoding.UTF8.GetString(intermediate);
            return str;
        }

        byte[] IDbSecurity.EncryptBytes(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var intermediate = EncryptToBytes(data);
            return intermediate;
        }

        byte[] IDbSecurity.DecryptBytes(byte[] data)
        {
            return DecryptBytes(data);
        }

        private byte[] GetIdeSerial()
        {
            lock (ideLock)
            {
                if (ideIsCached)
                    return cachedIde;
            }

            // Two threads that both miss the cache may each call the provider; whichever stores
            // last becomes the cached value.
            var result = GetIdeSerialInternal();

            lock (ideLock)
            {
                cachedIde = result;
                ideIsCached = true;

                return cachedIde;
            }
        }

        /// <summary>
        /// Same caching as GetIdeSerial, except that a provider exception is logged and yields null
        /// without setting the flag, so the next call tries the provider again.
        /// </summary>
        private byte[] GetVolumeSerial()
        {
            try
            {
                lock (volumeLock)
                {
                    if (volumeLockIsCached)
                        return cachedVolume;
                }

                var result = GetVolumeSerialInternal();

                lock (volumeLock)
                {
                    cachedVolume = result;
                    volumeLockIsCached = true;

                    return cachedVolume;
                }
            }
            catch (Exception ex)
            {
                this.LogWarning("GetVolumeSerial error", ex);
                return null;
            }
        }

        private byte[] GetOsSerial()
        {
            lock (osLock)
            {
                if (osIsCached)
                    return cachedOs;
            }

            var result = GetOsSerialInternal();

            lock (osLock)
            {
                cachedOs = result;
                osIsCached = true;

                return cachedOs;
            }
        }
    }
}
