using System;

namespace JapaneseTool
{
    public class CharacterSetHelper
    {
        /// <summary>
        /// True when s holds a CJK ideograph (the unified block, extension A, or the compatibility
        /// ideographs).
        /// </summary>
        public static bool ContainsKanji(string s)
        {
            foreach (char c in s)
            {
                if ((c >= '\u4E00' && c <= '\u9FFF') || (c >= '\u3400' && c <= '\u4DBF') || (c >= '\uF900' && c <= '\uFAFF'))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when s holds hiragana or katakana.
        /// </summary>
        public static bool ContainsJapanese(string s)
        {
            foreach (char c in s)
            {
                if (c >= '\u3040' && c <= '\u30FF')
                    return true;
            }
            return false;
        }
    }
}
