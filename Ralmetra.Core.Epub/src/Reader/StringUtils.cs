using System;
using System.Linq;
using System.Text;

namespace Ralmetra.Core.Epub.Reader
{
	public static class StringUtils
	{
		/// <summary>
		/// Removes all occurrences of soft hypens (&amp;#173;, &amp;shy;) from given text.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string RemoveShy(this string s)
		{
            // The builder lets the three removals run in sequence without building an intermediate
            // string for each one.
            StringBuilder strB = new StringBuilder(s);
			return strB
				.Replace("&#173;", string.Empty)
				.Replace("&shy;", string.Empty)
				.Replace('\xAD'.ToString(), string.Empty).ToString();
		}

		/// <summary>
		/// Checks if given text contains soft hypens.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static bool ContainsShy(this string text)
		{
            // A text with none of the three forms skips the slower FindOmittingShy scan.
            return (text.Contains("&#173;")
				|| text.Contains("&shy;")
				|| text.IndexOf('\xAD') != -1);
		}

		/// <summary>
		/// Finds phrase in string ignoring (skipping) soft hypens (&amp;shy; -> \xAD) that may appear inside string one searches for.
		/// <para>Naive implementation, running in O(N^2), but it's ok because it's not used a lot.</para>
		/// </summary>
		/// <param name="s">lookup string</param>
		/// <param name="phrase">string to search for</param>
		/// <returns>index of found position or -1</returns>
		public static int FindOmittingShy(this string s, string phrase, out int foundTextLen)
		{
			// A phrase must be non-empty, since the first character is read before the loop.
			foundTextLen = 0;

			int firstOccur = -1;
			int j = 0;
            char match = phrase[j];

			// Soft hyphens inside s are skipped without advancing j, so "ex\xADample" matches
			// "example" and the hit length counts the hyphen.
			for (int i = 0; i < s.Length; ++i)
			{
				char curr = s[i];
				if (curr == '\xAD')
					continue;

	            // The case-insensitive test compares each character only against the lower and
	            // upper forms of the phrase character, with no culture rules.
	            if (curr == match || curr == char.ToLower(match) || curr == char.ToUpper(match))
				{
					if (j == 0)
						firstOccur = i;
					++j;
					if (j == phrase.Length)
					{
						// This counts the skipped soft hyphens too; for "ab\xADc" and "abc"
						// firstOccur is 0 and the length is 4.
						foundTextLen = i - firstOccur + 1;
						return firstOccur;
					}
				}
				else
				{
					// After a partial match, i returns to firstOccur and the loop's ++i resumes at
					// the next character, so overlapping starts are retried.
					if (firstOccur != -1)
						i = firstOccur;
					firstOccur = -1;
					j = foundTextLen = 0;
				}
                // When j was reset to 0 this goes back to the first phrase character.
                match = phrase[j];
			}

			foundTextLen = 0;
			return -1;
		}
	}
}
