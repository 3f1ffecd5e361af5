/*
 * Hashes the UTF-8 bytes of a string. It returns either the raw 64-byte SHA-512 digest, or the
 * 32-byte SHA-256 digest as a 44-character Base64 string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class HashExtensions
    {
        public static byte[] Sha512(this string input)
        {
            using var sha512 = SHA512.Create();
            // A null input raises ArgumentNullException from Encoding.GetBytes.
            var inputBytes = Encoding.UTF8.GetBytes(input);
            return sha512.ComputeHash(inputBytes);
        }
        
        public static string ToSha256(this string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }
            
            using var sha = SHA256.Create();
            var bytes = Encoding.UTF8.GetBytes(input);
            var hash = sha.ComputeHash(bytes);
            return Convert.ToBase64String(hash);
        }
    }
}
