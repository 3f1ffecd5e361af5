/*
 * Strips leading and trailing punctuation from a StringBuilder in place and returns the same
 * instance. For example, "(hi)." gives a leading count of 1 and a trailing count of 2, leaving
 * "hi".
 */
using System.Text;

namespace Ralmetra.Core.Audio.Pronunciation
{
    public static class StringExt
    {
        public static StringBuilder TrimPunctuation(this StringBuilder value)
        {
            int firstIndex = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsPunctuation(value[i])) { break; }
                firstIndex++;
            }
            int lastLength = 0;
            for (int i = value.Length - 1; i >= 0; i--)
            {
                if (!char.IsPunctuation(value[i])) { break; }
                lastLength++;
            }
            if (firstIndex == 0 && lastLength == 0)
            {
                return value;
            }
            // If every character is punctuation, both counts equal the length. Clearing avoids
            // removing the same characters twice, which would put the second Remove out of range.
            if (firstIndex == value.Length && lastLength == value.Length)
            {
                value.Clear();
                return value;
            }
            if (firstIndex > 0)
            {
                value = value.Remove(0, firstIndex);
            }
            if (lastLength > 0)
            {
                value = value.Remove(value.Length - lastLength, lastLength);
            }
            return value;
        }
    }
}
