/*
 * Replaces words in text with entries from a word map, matching them regardless of case. Keys are
 * stored as StringBuilders under a case-folding comparer, so lookups can use a reused builder
 * instead of building a new string for each word. TranslatePhrase copies the phrase character by
 * character. When a word ends, it swaps the just-copied word for its translation if there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralmetra.Core.Audio.Pronunciation
{
    /// <summary>
    /// Use as English audio pronunciation helper - translates all words in the given text
    /// to their phonetic counterparts.
    /// </summary>
    public sealed class DictionaryTranslator : IPhoneticTranslator
    {
        /// <summary>
        /// Keys are lower-cased when built and never changed afterwards, which keeps their hashes
        /// stable.
        /// </summary>
        private readonly IDictionary<StringBuilder, string> wordMap;

        /// <summary>
        /// A single builder reused by every GetTranslation call on this instance to hold the lookup
        /// key.
        /// </summary>
        readonly StringBuilder testBuilder = new StringBuilder(32);

        /// <summary>
        /// Initializes the <see cref="DictionaryTranslator"/>.
        /// </summary>
        /// <param name="wordMap">Dictionary of English words and their IPA counterparts</param>
        public DictionaryTranslator(IDictionary<string, string> wordMap)
        {
            if (wordMap == null) throw new ArgumentNullException("wordMap");

            // Keys that differ only in case collide here, so they are grouped and the first
            // entry of each group is kept.
            this.wordMap = wordMap.GroupBy(kvp => kvp.Key.ToLowerInvariant()).ToDictionary(
                g => new StringBuilder(g.Key),
                g => g.First().Value,
                new WordComparer()
            );
        }

        string IPhoneticTranslator.GetTranslation(string word)
        {
            if (word == null) throw new ArgumentNullException("word");

            return GetTranslation(word);
        }

        /// <summary>
        /// Gets the phonetic translation of the given word
        /// </summary>
        /// <param name="word">English world to be translated to IPA</param>
        /// <returns>Translated english word</returns>
        private string GetTranslation(string word)
        {
            testBuilder.Clear();
            testBuilder.Append(word);

            string translation;
            if (!wordMap.TryGetValue(testBuilder, out translation))
                return null;

            return translation;
        }

        string IPhoneticTranslator.TranslatePhrase(string phrase)
        {
            // Null, empty or whitespace-only phrases are returned unchanged.
            if (string.IsNullOrWhiteSpace(phrase)) return phrase;

            StringBuilder phraseCopy = new StringBuilder(phrase.Length);
            StringBuilder wordBuilder = new StringBuilder(16);
            // Holds the index of the most recent word character. A lookup fires only on the first
            // separator right after a word; later separators in a run find wordBuilder empty.
            int lastNonWordIndex = 1;

            for (int i = 0; i < phrase.Length; i++)
            {
                if (char.IsWhiteSpace(phrase[i]) || char.IsPunctuation(phrase[i]))
                {
                    // The separator has not been appended to phraseCopy yet, so the word is still
                    // the tail of phraseCopy. In "Hello, world", the ',' at index 5 triggers a
                    // lookup of "Hello" while phraseCopy ends in "Hello".
                    if (lastNonWordIndex + 1 == i)
                    {
                        // at least 1 word symbol present
                        if (wordBuilder.Length > 0)
                            CheckForTranslation(phraseCopy, wordBuilder);
                    }
                }
                else
                {
                    lastNonWordIndex = i;
                    wordBuilder.Append(phrase[i]);
                }

                phraseCopy.Append(phrase[i]);
            }

            // A word at the end of the phrase has no separator after it, so it is checked here.
            if (wordBuilder.Length > 0)
                CheckForTranslation(phraseCopy, wordBuilder);

            return phraseCopy.ToString();
        }

        private void CheckForTranslation(StringBuilder phraseCopy, StringBuilder wordBuilder)
        {
            try
            {
                string translation;
                if (!wordMap.TryGetValue(wordBuilder, out translation))
                {
                    // no translation found
                    return;
                }

                // Replaces the word's characters at the end of phraseCopy with the translation.
                phraseCopy.Remove(phraseCopy.Length - wordBuilder.Length, wordBuilder.Length);
                phraseCopy.Append(translation);
            }
            finally
            {
                // The builder is cleared whether or not a match was found, ready for the next
                // word.
                wordBuilder.Clear();
            }

        }

        private class WordComparer : IEqualityComparer<StringBuilder>
        {
            public bool Equals(StringBuilder x, StringBuilder y)
            {
                // One null and one non-null, or different lengths, are unequal. Two nulls pass
                // here and return true on the reference check.
                if (x?.Length != y?.Length) { return false; }

                if (ReferenceEquals(x, y)) { return true; }
                for (int i = 0; i < x.Length; i++)
                {
                    if (char.ToLowerInvariant(x[i]) != char.ToLowerInvariant(y[i])) { return false; }
                }
                return true;

            }

            public int GetHashCode(StringBuilder obj)
            {
                if (obj == null)
                {
                    return 0;
                }
                // The sum ignores character order, so anagrams share a hash and Equals tells them
                // apart. Case is folded, so the hash agrees with Equals.
                int hashCode = 13;
                for (int i = 0; i < obj.Length; i++)
                {
                    hashCode += char.ToLowerInvariant(obj[i]).GetHashCode() * 31;
                }
                return hashCode;

            }

        }
    }
}
