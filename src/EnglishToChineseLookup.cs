using System;
using System.Collections.Generic;

namespace JapaneseTool
{
    /// <summary>
    /// Finds Chinese words by the English words of their meanings. The index maps each English
    /// word to the ids of the words whose meanings hold it.
    /// </summary>
    public class EnglishToChineseLookup
    {
        private static readonly char[] separators = { ' ', '\t', '\r', '\n', ',', ';', '.', '(', ')', '"', '!', '?', ':' };

        private static readonly Dictionary<String, bool> skipWords = CreateSkipWords();

        private Dictionary<string, List<int>> index = new Dictionary<string, List<int>>();
        private bool ready = false;

        /// <summary>
        /// English words too common to narrow a search. The empty word is what Split gives for
        /// runs of spaces.
        /// </summary>
        public static Dictionary<String, bool> CreateSkipWords()
        {
            Dictionary<String, bool> skipWords = new Dictionary<String, bool>();
            foreach (string s in new string[] { "", "a", "an", "the", "to", "of", "in", "on", "at", "by", "for", "with", "from", "as", "into", "and", "or",
                "i", "you", "he", "she", "it", "we", "they", "me", "him", "her", "us", "them", "my", "your", "his", "its", "our", "their" })
            {
                skipWords.Add(s, true);
            }
            return skipWords;
        }

        private static string[] Words(string text)
        {
            return text.ToLowerInvariant().Split(separators);
        }

        public EnglishToChineseLookup(CDictionary cdict)
        {
            cdict.@with<CDictionary.WordMeaning>(delegate(CDictionary.WordMeaning meaning)
            {
                foreach (string word in Words(meaning.meaning))
                {
                    if (!index.ContainsKey(word))
                        index.Add(word, new List<int>());
                    if (!index[word].Contains(meaning.id.Value))
                        index[word].Add(meaning.id.Value);
                }
            });
            ready = true;
        }

        public bool isReady()
        {
            return ready;
        }

        /// <summary>
        /// The ids of the words whose meanings hold every word of the sentence that is not a skip
        /// word, each once. The first such word takes every id it finds, and each later word keeps
        /// only the ids it finds too.
        /// </summary>
        public List<int> lookup(string sentence)
        {
            List<int> result = null;
            foreach (string word in Words(sentence))
            {
                if (skipWords.ContainsKey(word))
                    continue;
                List<int> found = index.ContainsKey(word) ? index[word] : new List<int>();
                result = (result == null) ? new List<int>(found) : result.FindAll(found.Contains);
            }
            return result ?? new List<int>();
        }
    }
}
