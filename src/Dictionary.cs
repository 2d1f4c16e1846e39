/*
 * Looks up and extends a Chinese dictionary database, and generates kana spellings that sound like
 * a given string. CDictionary is built only through Load, prepares three parameterised commands in
 * its constructor and reuses them for every lookup and insert. Lookups bind a parameter, then hand
 * each result row to a caller's delegate through the inherited With. SoundsLike takes a hiragana
 * string and walks outward from it level by level, applying character substitution rules to
 * produce variants and passing each new variant, with its edit distance, to a sink until the sink
 * asks to stop. The two classes share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

namespace JapaneseTool
{
	/// <summary>
	/// Its constructor is private, so callers get instances only from Load.
	/// </summary>
	public class CDictionary : Dict
	{
		const string dbname = "ChineseDictionary.mdb";

		/// <summary>
		/// Each command is created once in the constructor and reused, so each lookup clears and
		/// rebinds its parameter before running.
		/// </summary>
		OleDbCommand select_charid_by_char_cmd;
		OleDbCommand select_word_by_writing_cmd;
		OleDbCommand select_max_word_id_cmd;

		public delegate void CharReader(int char_id, char c);
		public delegate void WordReader(int word_id, string writing, string pronunciation);

		/// <summary>
		/// Equality and hash code both depend only on id, so two entries with the same id count as
		/// one key in a dictionary or set.
		/// </summary>
		[AttributeTable("vocab_word", "word_id")]
		public class VocabEntry : DBRow
		{
			public override bool Equals(object obj)
			{
				if (!(obj is VocabEntry))
					return false;
				VocabEntry other = (VocabEntry)obj;
				return this.id == other.id;
			}

			public override int GetHashCode()
			{
				return id.GetHashCode();
			}

			public override string ToString()
			{
				return id.ToString();
			}
		}

		[AttributeTable("character_pronunciation", "char_id")]
		public class CharPronunciation : SingleColumnDBRow
		{
			[AttributeColumn("pronunciation")]
			public string pronunciation = null;
		}

		[AttributeTable("word_meanings", "word_id")]
		public class WordMeaning : SingleColumnDBRow
		{
			[AttributeColumn("meaning")]
			public string meaning = null;
		}

		[AttributeTable("words", "word_id")]
		public class Words : SingleColumnDBRow
		{
			[AttributeColumn("writing")]
			public string writing = null;
			[AttributeColumn("pronunciation")]
			public string pronunciation = null;
		}

		/// <summary>
		/// Returns null when the database file is not in the working directory. Otherwise it calls
		/// MaybeCopyDatabaseToUserFolder with a callback whose body is empty, so nothing is done
		/// with the connections and versions that callback receives.
		/// </summary>
		internal static CDictionary Load()
		{
			if (File.Exists(dbname))
			{
				MaybeCopyDatabaseToUserFolder(dbname,
					delegate(OleDbConnection currentDB, int currentVersion, OleDbConnection originalDB, int originalVersion)
					{
					});
				return new CDictionary();
			}
			return null;
		}

		private CDictionary() : base(dbname, true)
		{
			select_charid_by_char_cmd = CreateCmd("SELECT char_id FROM characters WHERE c=@kanji");
			select_word_by_writing_cmd = CreateCmd("SELECT word_id, pronunciation FROM words WHERE writing=@writing");
			select_max_word_id_cmd = CreateCmd("SELECT Max(words.word_id) FROM words");
		}

		public bool WithCharIDOfChar(char c, HasElements doHasElements, CharReader doEntry)
		{
			select_charid_by_char_cmd.Parameters.Clear();
			select_charid_by_char_cmd.Parameters.AddWithValue("@kanji", c);
			return With(select_charid_by_char_cmd, doHasElements,
				delegate(OleDbDataReader reader)
				{
					if (doEntry != null) doEntry(reader.GetInt32(0), c);
				});
		}

		/// <summary>
		/// Works like WithCharIDOfChar. For each row, doEntry receives word_id, the writing that
		/// was searched for, and the stored pronunciation read as a string.
		/// </summary>
		public bool WithWordByWriting(string writing, HasElements doHasElements, WordReader doEntry)
		{
			select_word_by_writing_cmd.Parameters.Clear();
			select_word_by_writing_cmd.Parameters.AddWithValue("@writing", writing);
			return With(select_word_by_writing_cmd, doHasElements,
				delegate(OleDbDataReader reader)
				{
					if (doEntry != null) doEntry(reader.GetInt32(0), writing, reader.GetString(1));
				});
		}

		/// <summary>
		/// Stores the text as a word_meanings row keyed by the caller's word_id. The word id is not
		/// checked against the words table here.
		/// </summary>
		internal void AddDefinition(int word_id, string text, bool sync)
		{
			WordMeaning meaning = new WordMeaning();
			meaning.id = word_id;
			meaning.meaning = text;
			base.insert(meaning, true, sync);
		}

		internal void AddPronunciation(string word_writing, string pronunciation, bool sync)
		{
			Words word = new Words();
			word.writing = word_writing;
			word.pronunciation = pronunciation;
			// The new word's id is one more than the current maximum id in words. For example, if
			// the maximum is 41, the row gets 42.
			word.id = 1 + (int)this.select_max_word_id_cmd.ExecuteScalar();
			insert(word, true, sync);
		}
	}

	class SoundsLike
	{
		public delegate bool SoundsLikeSink(string s, int editDistance);

		/// <summary>
		/// Strings already passed to the sink, strings at the level being processed, and strings
		/// found for the next level. EmitString checks all three, so a string is queued at most
		/// once per Iterate.
		/// </summary>
		Dictionary<string, bool> alreadyProcessedEdits = new Dictionary<string, bool>();
		Dictionary<string, bool> currentEdits = new Dictionary<string, bool>();
		Dictionary<string, bool> nextLevelOfEdits = new Dictionary<string, bool>();
		
		/// <summary>
		/// Breadth-first walk over spellings reachable by the edits below. Every string at distance
		/// d reaches the sink before any string at distance d+1. The sink returns true to stop the
		/// walk. The three sets are instance fields, emptied at the start of each call.
		/// </summary>
		public void Iterate(string rootString, SoundsLikeSink sink)
		{
			alreadyProcessedEdits.Clear();
			nextLevelOfEdits.Clear();
			nextLevelOfEdits.Add(rootString, true);
			int editDistance = 0;
			while (nextLevelOfEdits.Count > 0)
			{
				// Promotes the next level to current and starts a fresh set, so edits produced
				// while walking this level land one distance further out.
				currentEdits = nextLevelOfEdits;
				nextLevelOfEdits = new Dictionary<string,bool>();

				foreach (string s in currentEdits.Keys)
				{
					alreadyProcessedEdits.Add(s, true);
					if (sink(s, editDistance))
						return;
					// Pads the string with one '\0' slot at each end. "かお" becomes
					// ['\0','か','お','\0'], so EmitAllEdits can read s[i-1] and s[i+1] at the ends
					// without bounds checks, and the sentinel matches no rule.
					char[] chars = new char[s.Length + 2];
					for (int i = 0; i < s.Length; i++)
						chars[i + 1] = s[i];
					EmitAllEdits(chars);
				}
				editDistance++;
			}
		}

		/// <summary>
		/// pos is a padded index. The copy drops both sentinels and overwrites original position
		/// pos-1 with toChar.
		/// </summary>
		private void emitCharSwap(char[] s, int pos, char fromChar, char toChar)
		{
			char[] copy = new char[s.Length - 2];
			for (int i = 1; i < s.Length - 1; i++)
				copy[i - 1] = s[i];
			copy[pos - 1] = toChar;
			EmitString(new String(copy));
		}

		/// <summary>
		/// Drops the character at padded pos. For "かい" padded to length 4 with pos 2, the copy has
		/// length 1 and yields "か".
		/// </summary>
		private void emitCharRemove(char[] s, int pos)
		{
			char[] copy = new char[s.Length - 2 - 1];
			for (int i = 1; i < pos; i++)
				copy[i - 1] = s[i];
			for (int i = pos + 1; i < s.Length - 1; i++)
				copy[i - 2] = s[i];
			EmitString(new String(copy));
		}

		/// <summary>
		/// Removes the character at pos, then overwrites the character that slides into its place
		/// with swap. For "きいあ" with pos 2 and swap 'や', the result is "きや".
		/// </summary>
		private void emitCharRemoveAndSwapAfter(char[] s, int pos, char swap)
		{
			char[] copy = new char[s.Length - 2 - 1];
			for (int i = 1; i < pos; i++)
				copy[i - 1] = s[i];
			for (int i = pos + 1; i < s.Length - 1; i++)
				copy[i - 2] = s[i];
			copy[pos - 1] = swap;
			EmitString(new String(copy));
		}

		/// <summary>
		/// Inserts c just before padded pos and shifts the rest right by one. For "か" with pos 2
		/// and c 'い', the result is "かい".
		/// </summary>
		private void emitCharAdd(char[] s, int pos, char c)
		{
			char[] copy = new char[s.Length - 2 + 1];
			for (int i = 1; i < pos; i++)
				copy[i - 1] = s[i];
			for (int i = pos; i < s.Length - 1; i++)
				copy[i] = s[i];
			copy[pos - 1] = c;
			EmitString(new String(copy));
		}

		/// <summary>
		/// Inserts add before padded pos and replaces the character that follows it with swap.
		/// </summary>
		private void emitCharAddAndSwapAfter(char[] s, int pos, char add, char swap)
		{
			char[] copy = new char[s.Length - 2 + 1];
			for (int i = 1; i < pos; i++)
				copy[i - 1] = s[i];
			for (int i = pos; i < s.Length - 1; i++)
				copy[i] = s[i];
			copy[pos - 1] = add;
			copy[pos] = swap;
			EmitString(new String(copy));
		}

		/// <summary>
		/// Drops any string already seen in this walk, which also discards no-op edits that
		/// reproduce their input.
		/// </summary>
		private void EmitString(string outString)
		{
			if (!alreadyProcessedEdits.ContainsKey(outString) &&
					!currentEdits.ContainsKey(outString) &&
					!nextLevelOfEdits.ContainsKey(outString))
				nextLevelOfEdits[outString] = true;
		}

		/// <summary>
		/// For each real position, picks rules by the row of s[i] and by its neighbours. The rules
		/// add or remove a trailing vowel, interchange similar kana, toggle voicing, add or remove
		/// っ, and move between ん and the な/ま rows. Every candidate goes through EmitString.
		/// </summary>
		private void EmitAllEdits(char[] s)
		{
			for (int i = 1; i < s.Length - 1; i++)
			{
				if (aendings.ContainsKey(s[i]))
				{
					if (s[i + 1] == 'え')
						emitCharSwap(s, i + 1, 'え', 'い');
					else if (s[i + 1] == 'い')
						emitCharSwap(s, i + 1, 'い', 'え');
				}
				else if (iendings.ContainsKey(s[i]))
				{
					if (s[i + 1] == 'い')
						emitCharRemove(s, i + 1);
					else if (s[i] != 'い')
						emitCharAdd(s, i + 1, 'い');
					if (s[i] == 'し' || s[i] == 'ち' || s[i] == 'じ')
					{
						// One of these three swaps reproduces the input unchanged, and EmitString
						// discards it.
						emitCharSwap(s, i, s[i], 'し');
						emitCharSwap(s, i, s[i], 'ち');
						emitCharSwap(s, i, s[i], 'じ');
					}
					if (s[i] != 'い')
					{
						if (vowelLittleYMap.ContainsKey(s[i + 1]))
						{
							emitCharSwap(s, i + 1, s[i + 1], vowelLittleYMap[s[i + 1]]);
							emitCharSwap(s, i + 1, s[i + 1], vowelYMap[s[i + 1]]);
						}
						else if (yLittleYMap.ContainsKey(s[i + 1]))
						{
							emitCharSwap(s, i + 1, s[i + 1], yLittleYMap[s[i + 1]]);
						}
						else if (littleYVowelMap.ContainsKey(s[i + 1]))
						{
							char c = littleYVowelMap[s[i + 1]];
							emitCharSwap(s, i + 1, s[i + 1], c);
							emitCharSwap(s, i + 1, s[i + 1], vowelYMap[c]);
						}
					}
					else if (vowelYMap.ContainsKey(s[i + 1]))
					{
						emitCharRemoveAndSwapAfter(s, i, vowelYMap[s[i + 1]]);
					}
				}
				else if (uendings.ContainsKey(s[i]))
				{
					if (s[i + 1] == 'う')
						emitCharRemove(s, i + 1);
					else if (s[i] != 'う')
						emitCharAdd(s, i + 1, 'う');

					if (s[i] == 'う')
						emitCharSwap(s, i, s[i], 'ゆ');
					else if (s[i] == 'ゆ')
						emitCharSwap(s, i, s[i], 'う');
					else if (s[i] == 'す' || s[i] == 'つ' || s[i] == 'ず')
					{
						emitCharSwap(s, i, s[i], 'す');
						emitCharSwap(s, i, s[i], 'つ');
						emitCharSwap(s, i, s[i], 'ず');
					}
				}
				else if (eendings.ContainsKey(s[i]))
				{
					if (s[i + 1] == 'い')
						emitCharRemove(s, i + 1);
					else
						emitCharAdd(s, i + 1, 'い');
				}
				else if (oendings.ContainsKey(s[i]))
				{
					if (s[i + 1] == 'う' || s[i + 1] == 'お')
						emitCharRemove(s, i + 1);
					else
					{
						emitCharAdd(s, i + 1, 'う');
						if (s[i] != 'お')
							emitCharAdd(s, i + 1, 'お');
					}
				}

				if (voicedUnvoicedMap.ContainsKey(s[i]))
					emitCharSwap(s, i, s[i], voicedUnvoicedMap[s[i]]);
				// i > 1 keeps っ from being added before the first character. It is also skipped
				// when a っ already precedes this character.
				if (!vowels.ContainsKey(s[i]) && i > 1 && s[i - 1] != 'っ')
				    emitCharAdd(s, i, 'っ');

				if (s[i] == 'っ')
					emitCharRemove(s, i);
				else if (nstarts.ContainsKey(s[i]))
				{
					emitCharAdd(s, i, 'ん');
					if (nVowelMap.ContainsKey(s[i]))
						emitCharAddAndSwapAfter(s, i, 'ん', nVowelMap[s[i]]);
				}
				else if (yVowelMap.ContainsKey(s[i]))
				{
					// At i = 1 this reads the leading '\0' sentinel, so the rule still applies at
					// the start of the string.
					if (s[i - 1] != 'い')
					{
						emitCharAddAndSwapAfter(s, i, 'い', yVowelMap[s[i]]);
						emitCharAdd(s, i, 'い');						
					}
				}
				else if (s[i] == 'ん')
				{
					// Before a な/ま-row character ん is dropped outright. Before a vowel, ん and that
					// vowel merge into the matching な-row kana.
					if (nstarts.ContainsKey(s[i + 1]))
						emitCharRemove(s, i);
					else if (vowelNMap.ContainsKey(s[i + 1]))
						emitCharRemoveAndSwapAfter(s, i, vowelNMap[s[i + 1]]);
				}
			}
		}

		static Dictionary<char, char> VowelYMap()
		{
			return new Dictionary<char, char>() { { 'あ', 'や' }, {'お', 'よ'}, {'う', 'ゆ'} };
		}
		static Dictionary<char, char> VowelLittleYMap()
		{
			return new Dictionary<char, char>() { { 'あ', 'ゃ' }, { 'お', 'ょ' }, { 'う', 'ゅ' } };
		}
		static Dictionary<char, char> YLittleYMap()
		{
			return new Dictionary<char, char>() { { 'や', 'ゃ' }, { 'よ', 'ょ' }, { 'ゆ', 'ゅ' } };
		}
		static Dictionary<char, char> VowelNMap()
		{
			return new Dictionary<char, char>() { { 'あ', 'な' }, { 'い', 'に' }, { 'お', 'の' }, { 'え', 'ね' }, { 'う', 'ぬ' } };
		}
		static Dictionary<char, bool> Vowels()
		{
			// Characters before which EmitAllEdits never inserts っ.
			return new Dictionary<char, bool>() { { 'あ', true}, { 'い', true }, { 'う', true }, { 'え', true }, { 'お', true }, { 'ぁ', true }, { 'ぃ', true }, { 'ぅ', true }, { 'ぇ', true }, { 'ぉ', true }, { 'ゆ', true }, { 'ゅ', true }, { 'や', true }, { 'ゃ', true }, { 'よ', true }, { 'ょ', true }, { 'ら', true }, {'り', true}, {'る', true}, {'れ', true}, {'ろ', true}, {'わ', true}, {'を', true}, { 'っ', true } };
		}
		static Dictionary<char, char> VoicedUnvoicedMap()
		{
			return MakeBidirectional(new Dictionary<char, char>() { { 'か', 'が' }, { 'き', 'ぎ' }, { 'く', 'ぐ' }, { 'け', 'げ' }, { 'こ', 'ご' }, { 'た', 'だ' }, { 'ち', 'ぢ' }, { 'つ', 'づ' }, { 'て', 'で' }, { 'と', 'ど' }, { 'ば', 'ぱ' }, { 'び', 'ぴ' }, { 'ぶ', 'ぷ' }, { 'べ', 'ぺ' }, { 'ぼ', 'ぽ' } });
		}
		/// <summary>
		/// Adds each pair in both directions. Dictionary.Add throws if any character appears in two
		/// pairs, so keys and values must all be distinct.
		/// </summary>
		static Dictionary<char, char> MakeBidirectional(Dictionary<char, char> map)
		{
			Dictionary<char, char> result = new Dictionary<char, char>();
			foreach (char c in map.Keys)
			{
				char v = map[c];
				result.Add(c, v);
				result.Add(v, c);
			}
			return result;
		}
		/// <summary>
		/// Maps each value back to its key. The values must be distinct, or Add throws.
		/// </summary>
		static Dictionary<char, char> MakeReverse(Dictionary<char, char> map)
		{
			Dictionary<char, char> result = new Dictionary<char, char>();
			foreach (char c in map.Keys)
			{
				char v = map[c];
				result.Add(v, c);
			}
			return result;
		}

		static Dictionary<char, bool> AEndings()
		{
			return new Dictionary<char,bool>() { { 'あ', true}, { 'ゃ', true }, { 'ぁ', true }, { 'か', true }, { 'さ', true }, { 'た', true }, { 'な', true }, { 'は', true }, { 'ま', true }, { 'や', true }, { 'ら', true }, { 'わ', true }, { 'が', true }, { 'ざ', true }, { 'だ', true }, { 'ば', true }, { 'ぱ', true } };
		}
		static Dictionary<char, bool> IEndings()
		{
			return new Dictionary<char, bool>() { { 'い', true }, { 'ぃ', true }, { 'き', true }, { 'し', true }, { 'ち', true }, { 'に', true }, { 'ひ', true }, { 'み', true }, { 'り', true }, {'ぎ', true }, {'じ', true }, { 'ぢ', true }, { 'び', true }, { 'ぴ', true } };
		}
		static Dictionary<char, bool> UEndings()
		{
			return new Dictionary<char, bool>() { { 'う', true }, {'ぅ', true }, {'ゅ', true }, {'く', true }, {'す', true }, {'つ', true }, {'ぬ', true }, {'ふ', true }, {'む', true }, {'ゆ', true }, {'る', true }, {'ぐ', true }, {'ず', true }, {'づ', true }, {'ぶ', true }, {'ぷ', true } };
		}
		static Dictionary<char, bool> EEndings()
		{
			return new Dictionary<char,bool>() { { 'え', true}, { 'ぇ', true }, { 'け', true }, { 'せ', true }, { 'て', true }, { 'ね', true }, { 'へ', true }, { 'め', true }, { 'れ', true }, { 'げ', true }, {'ぜ', true }, { 'で', true }, { 'べ', true }, { 'ぺ', true } };
		}
		static Dictionary<char, bool> OEndings()
		{
			return new Dictionary<char,bool>() { { 'お', true}, { 'ぉ', true }, { 'ょ', true }, { 'こ', true }, { 'そ', true }, { 'と', true }, { 'の', true }, { 'ほ', true }, { 'も', true }, { 'よ', true }, { 'ろ', true }, { 'を', true }, { 'ご', true }, { 'ぞ', true }, { 'ど', true }, { 'ぼ', true }, { 'ぽ', true } };
		}
		static Dictionary<char, bool> NStarts()
		{
			return new Dictionary<char, bool>() { { 'な', true }, { 'に', true }, { 'ぬ', true }, { 'ね', true }, { 'の', true }, { 'ま', true }, { 'み', true }, { 'む', true }, { 'め', true }, { 'も', true } };
		}
		/// <summary>
		/// Static initializers run in textual order, so each MakeReverse below needs its source map
		/// to be declared above it. Moving vowelNMap below nVowelMap would pass null.
		/// </summary>
		static Dictionary<char, bool> aendings = AEndings();
		static Dictionary<char, bool> iendings = IEndings();
		static Dictionary<char, bool> uendings = UEndings();
		static Dictionary<char, bool> eendings = EEndings();
		static Dictionary<char, bool> oendings = OEndings();
		static Dictionary<char, bool> nstarts = NStarts();
		static Dictionary<char, char> vowelNMap = VowelNMap();
		static Dictionary<char, char> nVowelMap = MakeReverse(vowelNMap);
		static Dictionary<char, char> vowelYMap = VowelYMap();
		static Dictionary<char, char> yVowelMap = MakeReverse(vowelYMap);
		static Dictionary<char, char> vowelLittleYMap = VowelLittleYMap();
		static Dictionary<char, char> littleYVowelMap = MakeReverse(vowelLittleYMap);
		static Dictionary<char, char> yLittleYMap = YLittleYMap();
		static Dictionary<char, char> littleYYMap = MakeReverse(yLittleYMap);
		static Dictionary<char, char> voicedUnvoicedMap = VoicedUnvoicedMap();
		static Dictionary<char, bool> vowels = Vowels();
	}
}
