namespace Ralmetra.Core.Utils
{
    /// <summary>
    /// Shortens long strings for logs by keeping the head and tail; for example, with maxLen 10, a
    /// 25-character string becomes 5 chars, "..(15)..", then the last 5 chars.
    /// </summary>
    public static class StringExt
    {
        /// <summary>
        /// Shortens a string to maximum length eprected by skipping middle characters and indicating how many letters were skipped
        /// </summary>
        public static string Shorten(string loggedText, int maxLen)
        {
            // The skipped count is Length minus maxLen, not the exact number removed; an odd
            // maxLen keeps one char fewer than maxLen.
            if (loggedText.Length > maxLen)
                return string.Format("{0}..({1})..{2}", loggedText.Substring(0, maxLen / 2),
                    loggedText.Length - maxLen, loggedText.Substring(loggedText.Length - maxLen / 2, maxLen / 2));
            else
                return loggedText;
        }
    }
}
