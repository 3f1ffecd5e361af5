/*
 * Computes a Base64 HMAC-SHA256 signature keyed by the UTF-8 bytes of the secret. The signed
 * string is the HTTP method, the lowercased URL-encoded URI, the username and a Base64 MD5 hash of
 * the body.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Ralmetra.Core.Api3.Reviews
{
    public static class HMACApiKey
    {
        public const string ApiKeyHeaderName = "X-API-Key";

        public static string ComputeHMAC(string requestUri, string requestHttpMethod, byte[] requestContent, string username, string secretKey)
        {
            var requestcontentBase64String = string.Empty;

            // A null or empty body adds nothing to the signed string, so the two give the same
            // signature.
            if (requestContent != null && requestContent.Length != 0)
            {
                using (var md5 = MD5.Create())
                {
                    requestcontentBase64String = Convert.ToBase64String(md5.ComputeHash(requestContent));
                }
            }

            var encodedurl = HttpUtility.UrlEncode(requestUri.ToLower());
            // Fields are joined with no separator, so this order fixes the signed string.
            var dataToMac = requestHttpMethod + encodedurl + username + requestcontentBase64String;

            var bytesOfdataToMac = Encoding.UTF8.GetBytes(dataToMac);
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(bytesOfdataToMac));
            }
        }
    }
}
