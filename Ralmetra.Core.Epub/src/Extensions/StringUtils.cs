/*
 * Extension helpers for the soft hyphen, which can appear as the entity "&#173;", the entity
 * "&shy;" or the raw U+00AD character. RemoveShy and ContainsShy handle all three forms, but
 * FindOmittingShy skips only the raw character.
 */
using System;
using System.Text;

namespace Ralmetra.Core.Epub.Extensions
{
    public static class StringUtils
    {        
        public static string RemoveShy(this string s)
        {
            return new StringBuilder(s).Replace("&#173;", String.Empty).Replace("&shy;", String.Empty).Replace(((char) 0xAD).ToString(),String.Empty).ToString();
        }

        public static bool ContainsShy(this string text)
        {
            return text.Contains("&#173;") || text.Contains("&shy;") || text.IndexOf((char) 0xAD) != -1;
        }
        public static int FindOmittingShy(this string s, string phrase, out int foundTextLen)
        {
            foundTextLen = 0;
            int sIndex_start = -1;
            int phraseIndex = 0;
            char c = phrase[phraseIndex];

            for (int sIndex = 0; sIndex < s.Length; sIndex++)
            {
                char sC = s[sIndex];

                if (sC == 0xAD) // shy char
                {
                    continue;
                }

                if (sC == c || sC == char.ToLower(c) || sC == char.ToUpper(c))
                {
                    if (phraseIndex == 0)
                    {
                        sIndex_start = sIndex;
                    }
                    ++phraseIndex;
                    if (phraseIndex == phrase.Length)
                    {
                        foundTextLen = sIndex - sIndex_start + 1;
                        return sIndex_start;
                    }
                }
                else
                {
                    sIndex_start = -1;
                    phraseIndex = foundTextLen = 0;
                }
                c = phrase[phraseIndex];
            }
            foundTextLen = 0;
            return -1;
        }
    }
}
