using System;
using System.Text;

using System.Security.Cryptography;

namespace Ralmetra.Core.Comm
{
    internal static class Hmac
    {
        public const int BLOCK_SIZE = 64; // block size in bytes of SHA1
        private const byte PADDING = 0;
        private const byte OUTER_PADDING = 0x5c; // 92
        private const byte INNER_PADDING = 0x36; // 54

        internal static byte[] ComputeHMac(byte[] msg, byte[] secret)
        {
            var hasher = SHA1.Create();

            //  step 1: if the key is longer than the block size, replace it with the SHA1 hash of the key
            if (secret.Length > BLOCK_SIZE)
            {
                secret = hasher.ComputeHash(secret);
            }

            //  step 2: if the key is shorter than the block size, pad it with zeros up to the block size
            if (secret.Length < BLOCK_SIZE)
            {
                byte[] padding = new byte[BLOCK_SIZE];
                secret.CopyTo(padding, 0);
                for (int i = secret.Length; i < padding.Length; i++)
                {
                    padding[i] = 0;
                }
                secret = padding;
            }


            // step 3: calculate outer padding = 0x5c bytes with length equal to length of K and XOR it with K
            byte[] outerPad = new byte[BLOCK_SIZE];
            for (int i = 0; i < BLOCK_SIZE; i++)
            {
                outerPad[i] = OUTER_PADDING;
            }
            outerPad = xorArrays(outerPad, secret);

            // step 4: calculate inner padding = 0x36 bytes with length equal to length of K and XOR it with K
            byte[] innerPad = new byte[BLOCK_SIZE];
            for (int i = 0; i < BLOCK_SIZE; i++)
            {
                innerPad[i] = INNER_PADDING;
            }
            innerPad = xorArrays(innerPad, secret);

            // step 5: concatenate inner padding with message
            byte[] step5 = new byte[BLOCK_SIZE + msg.Length];
            innerPad.CopyTo(step5, 0);
            msg.CopyTo(step5, BLOCK_SIZE);
            
            // step 6: hash the result of step 5 and append it to the outer padding (step 7)
            byte[] step7 = new byte[BLOCK_SIZE + hasher.HashSize / 8];
            outerPad.CopyTo(step7, 0);
            hasher.ComputeHash(step5).CopyTo(step7, BLOCK_SIZE);

            // step 8: hash it and return
            return hasher.ComputeHash(step7);
        }

        public static string ComputeHmacHex(String msg, byte[] secret)
        {
            return BitConverter.ToString(ComputeHMac(Encoding.UTF8.GetBytes(msg), secret)).Replace("-", string.Empty).ToLower();
        }

        private static byte[] xorArrays(byte[] buf, byte[] key)
        {
            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = (byte)(buf[i] ^ key[i]);
            }
            return buf;
        }
    }
}
