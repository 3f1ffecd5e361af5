namespace Ralmetra.Kindle.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text itself when it has at most maxLength characters; otherwise its beginning with an
        /// ellipsis, maxLength characters in all.
        /// </summary>
        public static string Ellipsize(this string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }

            return text.Substring(0, maxLength - 1) + "\u2026";
        }
    }
}
