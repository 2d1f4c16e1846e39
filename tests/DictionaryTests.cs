/*
 * Loads the Japanese and Chinese dictionaries once for the whole fixture, after wiping the user
 * folder, and checks lookups, contributions with their change-log rows, English-to-Chinese search
 * and the upgrade of a user copy. Every test shares the same dict and cdict, so rows one test adds
 * stay in the user copies for the tests after it. Raw counts are read back from the .mdb files
 * through Home.Scalar.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using NUnit.Framework;

namespace JapaneseTool.Tests
{
    /// <summary>
    /// The dictionaries as the program loads them: from the shipped files in the working folder,
    /// through the Jet stand-in, into copies in the user folder.
    /// </summary>
    [TestFixture]
    public class DictionaryTests
    {
        JDictionary dict;
        CDictionary cdict;

        /// <summary>
        /// Runs once before every test in the fixture. Reset deletes the user folder first, so Load
        /// has to make fresh copies, which the copy test below relies on.
        /// </summary>
        [TestFixtureSetUp]
        public void Load()
        {
            Home.Reset();
            dict = JDictionary.Load();
            cdict = CDictionary.Load();
        }

        /// <summary>
        /// The lookup methods fill a dictionary keyed by id, and only its keys are kept. Sorting
        /// them makes the comparisons independent of the dictionary's order.
        /// </summary>
        static List<int> Ids(Action<Dictionary<int, int>> lookup)
        {
            Dictionary<int, int> set = new Dictionary<int, int>();
            lookup(set);
            return set.Keys.OrderBy(k => k).ToList();
        }

        [Test]
        public void LoadCopiesTheShippedFilesIntoTheUserFolder()
        {
            Assert.IsTrue(File.Exists(Path.Combine(Home.UserFolder, "JapaneseDictionary.mdb")));
            Assert.IsTrue(File.Exists(Path.Combine(Home.UserFolder, "ChineseDictionary.mdb")));
        }

        [Test]
        public void LooksUpByWritingReadingConjugationAndName()
        {
            CollectionAssert.AreEqual(new[] { 4 }, Ids(s => dict.LookupEntryIDsByKanjiOrReading(s, "水")));
            CollectionAssert.AreEqual(new[] { 7, 8 }, Ids(s => dict.LookupEntryIDsByKanjiOrReading(s, "かえる")));
            CollectionAssert.AreEqual(new[] { 1 }, Ids(s => dict.LookupEntryIDsByConjugatedKanjiOrReading("食べました", s)));
            CollectionAssert.AreEqual(new[] { 3 }, Ids(s => dict.LookupEntryIDsByConjugatedKanjiOrReading("冷たかった", s)));
            // かえります is only the Godan verb 帰る: the Ichidan 変える would be かえます.
            CollectionAssert.AreEqual(new[] { 7 }, Ids(s => dict.LookupEntryIDsByConjugatedKanjiOrReading("かえります", s)));
            CollectionAssert.AreEqual(new[] { 1 }, Ids(s => dict.LookupNameIDsByKanjiOrReading(s, "たなか")));
            // A writing in kana that is also the reading of its entry.
            string file = Path.GetTempFileName();
            File.Copy("JapaneseDictionary.mdb", file, true);
            // Jet binds parameters by position, so 7, 9 and かえる fill @entry_id, @writing_id and
            // @keb in that order. This gives entry 7 a kana writing equal to its reading.
            Home.Scalar(file, "INSERT INTO entry_writing VALUES (@entry_id, @writing_id, @keb)", 7, 9, "かえる");
            JDictionary kana = new JDictionary(new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + file + "\""));
            // Even with the writing and the reading now both かえる, the conjugated lookup must still
            // yield only entry 7, and the plain lookup must still yield 7 and 8.
            CollectionAssert.AreEqual(new[] { 7 }, Ids(s => kana.LookupEntryIDsByConjugatedKanjiOrReading("かえります", s)));
            CollectionAssert.AreEqual(new[] { 7, 8 }, Ids(s => kana.LookupEntryIDsByKanjiOrReading(s, "かえる")));
        }

        [Test]
        public void GlossWordsAndExistenceChecks()
        {
            List<string> glosses = new List<string>();
            // The word is given as "Tea", yet the lowercase glosses "tea" and "tea ceremony" are
            // both expected.
            dict.WithGlossesLike("Tea", null, (JDictionary.GlossReader2)delegate(int id, string gloss, bool one) { glosses.Add(gloss); });
            CollectionAssert.AreEquivalent(new[] { "tea", "tea ceremony" }, glosses);
            Assert.IsTrue(dict.ExistsByKanjiOrReading("にほん"));
            Assert.IsTrue(dict.ExistsByNameKanjiOrReading("田中"));
            Assert.IsTrue(dict.ExistsByConjugatedKanjiOrReading("飲みました"));
            // The plain check does not deconjugate, so 飲みました fails here although the conjugated
            // check above finds it.
            Assert.IsFalse(dict.ExistsByKanjiOrReading("飲みました"));
            Assert.IsFalse(dict.ExistsByConjugatedKanjiOrReading("水を"));
        }

        [Test]
        public void NotesExamplesAndCrossReferencesAreStoredWithChangeLogRows()
        {
            dict.AddNote(8, "a note", true);
            dict.AddExample(8, "an example", false);
            dict.AddCrossReference(8, 9, true);
            Assert.AreEqual("a note", dict.readAllByID<JDictionary.SenseInfo>(8)[0].info);
            Assert.AreEqual("an example", dict.readAllByID<JDictionary.SenseExample>(8)[0].ex);
            List<int> xrefs = new List<int>();
            dict.WithEntriesByXref(9, null, xrefs.Add);
            CollectionAssert.AreEqual(new[] { 7 }, xrefs);
            string file = Path.Combine(Home.UserFolder, "JapaneseDictionary.mdb");
            // AddNote was called with true, so the row must have sync set, synced not set, and
            // insertOrRemove set.
            Assert.AreEqual(1, Home.Scalar(file, "SELECT COUNT(*) FROM changelog_sense_info WHERE sense_id=@sense_id AND info=@info AND sync AND NOT synced AND insertOrRemove", 8, "a note"));
            // The example was added with false, so its change-log row has sync unset.
            Assert.AreEqual(1, Home.Scalar(file, "SELECT COUNT(*) FROM changelog_sense_example WHERE sense_id=@sense_id AND NOT sync", 8));
            // One cross reference must leave two change-log rows between sense 8 and sense 9 as
            // sense_id_1.
            Assert.AreEqual(2, Home.Scalar(file, "SELECT COUNT(*) FROM changelog_sense_crossreference WHERE sense_id_1=@a OR sense_id_1=@b", 8, 9));
        }

        [Test]
        public void ChineseWordsAndContributions()
        {
            string pronunciation = null;
            Assert.IsTrue(cdict.WithWordByWriting("日本", null, delegate(int id, string w, string p) { pronunciation = p; }));
            Assert.AreEqual("ri4 ben3", pronunciation);
            cdict.AddPronunciation("猫", "mao1", false);
            int newId = 0;
            cdict.WithWordByWriting("猫", null, delegate(int id, string w, string p) { newId = id; });
            // The new word takes id 5 because the greatest word id in the shipped data is 4.
            Assert.AreEqual(5, newId, "one past the greatest word id");
            cdict.AddDefinition(newId, "cat", false);
            Assert.AreEqual("cat", cdict.readAllByID<CDictionary.WordMeaning>(newId)[0].meaning);
        }

        [Test]
        public void EnglishToChineseNarrowsByEveryWordButSkipWords()
        {
            EnglishToChineseLookup lookup = new EnglishToChineseLookup(cdict);
            Assert.IsTrue(lookup.isReady());
            // The double space and the capital are ignored, and "to" is a skip word, so only
            // "drink" narrows the search, to word 4.
            CollectionAssert.AreEqual(new[] { 4 }, lookup.lookup("to  Drink"));
            // Every remaining word must match the same Chinese word; no word matches both "drink"
            // and "water", so the result is empty.
            CollectionAssert.IsEmpty(lookup.lookup("drink water"));
            CollectionAssert.AreEqual(new[] { 1 }, lookup.lookup("the water"));
        }

        [Test]
        public void UpgradeCarriesTheUsersDataIntoANewerShippedDatabase()
        {
            // Load takes the shipped file from the working folder, so the test points the working
            // folder at a temporary copy and restores it in finally.
            string shipped = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(shipped);
            File.Copy("JapaneseDictionary.mdb", Path.Combine(shipped, "JapaneseDictionary.mdb"));
            string home = Environment.CurrentDirectory;
            Environment.CurrentDirectory = shipped;
            try
            {
                // Puts user data into the user copy: a new entry 6 and an unsynced note on it.
                dict.insert(new JDictionary.VocabEntry() { id = 6 }, false, false);
                dict.AddNote(6, "kept note", false);
                string user = Path.Combine(Home.UserFolder, "JapaneseDictionary.mdb");
                byte[] before = File.ReadAllBytes(user);
                JDictionary.Load();
                // The shipped version equals the user copy's, so Load must leave the user file
                // byte for byte as it was.
                CollectionAssert.AreEqual(before, File.ReadAllBytes(user), "equal versions leave the user copy as it was");

                // Raising the shipped version to 2 makes Load treat the shipped file as newer.
                // Marking it read-only checks that the fresh user copy does not inherit that
                // attribute.
                Home.Scalar("JapaneseDictionary.mdb", "UPDATE database_version SET version=@version", 2);
                File.SetAttributes("JapaneseDictionary.mdb", FileAttributes.ReadOnly);
                JDictionary upgraded = JDictionary.Load();
                Assert.AreEqual(0, (int)(File.GetAttributes(user) & FileAttributes.ReadOnly), "the user copy can be written");
                Assert.AreEqual(2, Home.Scalar(user, "SELECT version FROM database_version"));
                // The entry, its note and the note's unsynced change-log row must survive the
                // upgrade, and no backup file may be left in the user folder.
                Assert.AreEqual(1, upgraded.readAllByID<JDictionary.VocabEntry>(6).Count);
                Assert.AreEqual("kept note", upgraded.readAllByID<JDictionary.SenseInfo>(6)[0].info);
                Assert.AreEqual(1, Home.Scalar(user, "SELECT COUNT(*) FROM changelog_sense_info WHERE info=@info AND NOT sync", "kept note"));
                Assert.IsFalse(File.Exists(Path.Combine(Home.UserFolder, "_backup_JapaneseDictionary.mdb")));
            }
            finally
            {
                Environment.CurrentDirectory = home;
            }
        }
    }
}
