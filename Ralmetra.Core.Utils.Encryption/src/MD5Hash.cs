using System.Security.Cryptography;
using System.Text;

namespace Ralmetra.Core.Utils.Encryption
{
    public static class MD5Hash
    {
        /// <summary>
        /// MD5 of the UTF-8 bytes of the text, as 32 lowercase hex characters.
        /// </summary>
        public static string ComputeMD5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
