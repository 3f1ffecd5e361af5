/*
 * Replaces words in text with phonetic spellings from a word map, matching case-insensitively. The
 * constructor turns the map's keys into lowercase StringBuilder keys compared by WordComparer, so
 * lookups can go through builders that are filled and reused. TranslatePhrase copies the phrase
 * one character at a time and gathers each run of word characters into a builder.
 * CheckForTranslation then swaps that word at the end of the copy for its translation and empties
 * the builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralmetra.Core.Audio.Pronunciation
{
    public sealed class DictionaryTranslator : IPhoneticTranslator
    {
        private readonly IDictionary<StringBuilder, string> wordMap;
        /// <summary>
        /// Reused by every GetTranslation call and overwritten each time.
        /// </summary>
        private readonly StringBuilder testBuilder = new StringBuilder(32);

        public DictionaryTranslator(IDictionary<string, string> wordMap)
        {
            if (wordMap == null)
                throw new ArgumentNullException(nameof(wordMap));

            // Keys become lowercased builders so lookups can reuse one builder without allocating
            // a string per word; of keys that differ only in case, the first entry is kept.
            this.wordMap = new Dictionary<StringBuilder, string>(wordMap.GroupBy(kvp => kvp.Key.ToLowerInvariant()).ToDictionary(g => new StringBuilder(g.Key), g => g.First().Value), new WordComparer());
        }

        string IPhoneticTranslator.GetTranslation(string word)
        {
            if (word == null)
                throw new ArgumentNullException(nameof(word));

            return GetTranslation(word);
        }

        /// <summary>
        /// Fills the shared builder with the word and looks it up; the comparer ignores case, so
        /// "Hello" finds a key stored as "hello". Returns null when nothing matches.
        /// </summary>
        private string GetTranslation(string word)
        {
            testBuilder.Clear();
            testBuilder.Append(word);

            string built;
            return !wordMap.TryGetValue(testBuilder, out built) ? null : built;
        }

        string IPhoneticTranslator.TranslatePhrase(string phrase)
        {
            if (string.IsNullOrWhiteSpace(phrase))
                return phrase;

            StringBuilder phraseCopy = new StringBuilder(phrase.Length);
            StringBuilder wordStart = new StringBuilder(16);

            // Holds the index of the last word character; a separator closes the current word only
            // when it comes right after one.
            int spaceCounter = 1;
            for (int i = 0; i < phrase.Length; i++)
            {
                // Whitespace and punctuation both end a word, so an apostrophe splits "don't" into
                // "don" and "t", each looked up on its own.
                if (char.IsWhiteSpace(phrase[i]) || char.IsPunctuation(phrase[i]))
                {
                    if (spaceCounter + 1 == i && wordStart.Length > 0)
                    {
                        // Runs before the separator is appended, so the word is still the tail of
                        // phraseCopy. For "Hi, there", the comma at index 2 follows 'i' at index
                        // 1, so "Hi" is checked.
                        CheckForTranslation(phraseCopy, wordStart);
                    }
                }
                else
                {
                    spaceCounter = i;
                    wordStart.Append(phrase[i]);
                }

                phraseCopy.Append(phrase[i]);
            }

            // A word that runs to the end of the phrase has no separator after it, so it is
            // checked here.
            if (wordStart.Length > 0)
                CheckForTranslation(phraseCopy, wordStart);

            return phraseCopy.ToString();
        }

        private void CheckForTranslation(StringBuilder phraseCopy, StringBuilder wordBuilder)
        {
            try
            {
                string built;
                if (!wordMap.TryGetValue(wordBuilder, out built))
                    return;

                // Relies on the word being the last text in phraseCopy; the word's length says how
                // many characters to drop before the translation is added.
                phraseCopy.Remove(phraseCopy.Length - wordBuilder.Length, wordBuilder.Length);
                phraseCopy.Append(built);
            }
            finally
            {
                // Cleared whether or not a match was found, so the next word starts from an empty
                // builder.
                wordBuilder.Clear();
            }
        }

        private class WordComparer : IEqualityComparer<StringBuilder>
        {
            public bool Equals(StringBuilder x, StringBuilder y)
            {
                // One null and one non-null give null against a number, so false; two nulls pass
                // on to the reference check and return true.
                if (x?.Length != y?.Length)
                    return false;

                if (x == y)
                    return true;

                for (int i = 0; i < x.Length; i++)
                    if (char.ToLowerInvariant(x[i]) != char.ToLowerInvariant(y[i]))
                        return false;

                return true;
            }

            public int GetHashCode(StringBuilder obj)
            {
                if (obj == null)
                    return 0;

                // Sums lowercased character hashes, so case leaves the hash unchanged, matching
                // Equals; order is ignored too, so "abc" and "cab" share a hash and Equals tells
                // them apart.
                int hash = 13;
                for (int i = 0; i < obj.Length; i++)
                    unchecked
                    {
                        hash += char.ToLowerInvariant(obj[i]).GetHashCode() * 31;
                    }

                return hash;
            }
        }
    }
}
