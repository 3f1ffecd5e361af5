/*
 * Strips leading and trailing punctuation from a StringBuilder in place and returns the same
 * builder. It counts the punctuation at each end first and then removes those runs.
 */
using System.Text;

namespace Ralmetra.Core.Audio.Pronunciation
{
    public static class StringExt
    {
        public static StringBuilder TrimPunctuation(this StringBuilder value)
        {
            int startTake = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsPunctuation(value[i]))
                    break;
                startTake++;
            }

            int endTake = 0;
            for (int i = value.Length - 1; i >= 0; i--)
            {
                if (!char.IsPunctuation(value[i]))
                    break;
                endTake++;
            }

            if (startTake == 0 && endTake == 0)
                return value;

            // An all-punctuation builder such as "?!" gives 2 for both counts, and removing both
            // runs would drop the same characters twice.
            if (startTake == value.Length && endTake == value.Length)
            {
                value.Clear();
                return value;
            }

            if (startTake > 0)
                value = value.Remove(0, startTake);
            if (endTake > 0)
                value = value.Remove(value.Length - endTake, endTake);

            return value;
        }
    }
}
