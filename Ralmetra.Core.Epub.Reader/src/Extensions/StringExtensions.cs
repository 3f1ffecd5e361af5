using System;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Extensions
{
    /// <summary>
    /// String extensions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Makes the string a one liner by replacing every carriage return and new line with a single whitespace.
        /// </summary>
        /// <returns>The one line.</returns>
        /// <param name="source">Source.</param>
        public static string AsOneLine(this string source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // "\r\n" is replaced first so that a Windows line ending becomes one space, not two.
            var result = new StringBuilder(source).Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
            return result.ToString();
        }
    }
}
