// Stand-in for Mono.Security (shipped with the Android runtime, not served): the hex conversion
// and the X.509 certificate's SHA-1 hash that the older engine's certificate installer reads.
using System;
using System.Security.Cryptography;

namespace Mono.Security.Cryptography
{
    public static class CryptoConvert
    {
        /// <summary>
        /// Upper-case hex of the bytes, two digits each; null gives null.
        /// </summary>
        public static string ToHex(byte[] input) => input == null ? null : Convert.ToHexString(input);
    }
}

namespace Mono.Security.X509
{
    /// <summary>
    /// A DER-encoded certificate: parsing rejects data that is no certificate; Hash is the SHA-1 of
    /// the encoded certificate (its thumbprint).
    /// </summary>
    public class X509Certificate
    {
        private readonly byte[] raw;

        public X509Certificate(byte[] data)
        {
            using (System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(data))
            {
            }

            raw = (byte[])data.Clone();
        }

        public byte[] Hash => SHA1.HashData(raw);
    }
}
