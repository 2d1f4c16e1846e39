/*
 * Runs the main window's jobs end to end through one shared App started once for the fixture,
 * reading back the HTML it shows after each step. Lookup, Type, Click, Press and Follow drive the
 * window, and most of them return or leave the page read by the next assertion. Home finds
 * dialogs, fills their boxes and presses their buttons. The window, the vocab list and the user
 * dictionaries carry over from test to test. Tests that switch to Chinese therefore set Japanese
 * and Normal back at their end.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NUnit.Framework;

namespace JapaneseTool.Tests
{
    /// <summary>
    /// The jobs of the main window, run as a user runs them: text typed, mode and language chosen,
    /// the page read back, its links followed as the page stand-in follows a click.
    /// </summary>
    [TestFixture]
    public class LookupFormTests
    {
        /// <summary>
        /// Shared by every test; started in Start and stopped in Stop.
        /// </summary>
        App app;
        /// <summary>
        /// The page shown right after the start, kept before any test can replace it.
        /// </summary>
        string firstPage;

        [TestFixtureSetUp]
        public void Start()
        {
            Home.Reset();
            // Stores network preferences before the start so the start does not wait on a question
            // about them; after Home.Reset alone the first start shows the preferences dialog, as
            // UpdateTests.FirstStartAsksThenFindsANewerVersion shows.
            UserPreferences.SetNetworkPreferences(-1, 0);
            app = App.Start();
            firstPage = app.Page;
        }

        [TestFixtureTearDown]
        public void Stop()
        {
            app.Stop();
        }

        /// <summary>
        /// Follows a link that the page shows, given by its href.
        /// </summary>
        void Follow(string page, string href)
        {
            // Checks that the page offers the link in a quoted href, so the test fails if the page
            // never offers the call rather than running it anyway.
            StringAssert.Contains("\"javascript:window.external." + href + "\"", page);
            app.Follow("javascript:window.external." + href);
        }

        /// <summary>
        /// Waits for the dialog of type T, sets the text of the named box through Home.On and
        /// returns the form so the caller can press its button.
        /// </summary>
        T Dialog<T>(string box, string text) where T : Form
        {
            T form = Home.WaitForForm<T>();
            Home.On(form, () => Home.Find(form, box).Text = text);
            return form;
        }

        [Test]
        public void StartShowsTheWelcomePageWithBothDictionariesLoaded()
        {
            StringAssert.Contains("Welcome to Kanora Software's Japanese Tool.", firstPage);
            Assert.IsTrue((bool)app.Read("lookupLanguage", "Enabled"));
            Assert.IsTrue(File.Exists(Path.Combine(Home.UserFolder, "JapaneseDictionary.mdb")));
            Assert.IsTrue(File.Exists(Path.Combine(Home.UserFolder, "ChineseDictionary.mdb")));
        }

        [Test]
        public void JapaneseNormalShowsOneMatchInFullAndSeveralAsAnIndex()
        {
            string page = app.Lookup("食べる");
            StringAssert.Contains("to eat", page);
            StringAssert.Contains("たべる", page);
            StringAssert.Contains("see also:", page);
            // A single match is shown in full, so its part of speech appears exactly once; the
            // page is the failure message.
            Assert.AreEqual(1, Regex.Matches(page, "Ichidan verb").Count, page);

            // Two entries share this reading, so the page is an index of links to entries 7 and 8
            // and shows no full entry.
            page = app.Lookup("かえる");
            StringAssert.Contains("Lookup('ByEntryID',7)", page);
            StringAssert.Contains("Lookup('ByEntryID',8)", page);
            StringAssert.DoesNotContain("see also:", page);

            // The inflected form still reaches the entry for to eat; 飲んだ does the same for to
            // drink.
            page = app.Lookup("食べました");
            StringAssert.Contains("to eat", page);
            StringAssert.Contains("see also:", page);
            StringAssert.Contains("to drink", app.Lookup("飲んだ"));

            StringAssert.Contains("Tanaka surname", app.Lookup("田中"));
        }

        [Test]
        public void SoundModeGroupsEntriesThatSoundAlike()
        {
            // かいる has no entry of its own, so Sound mode shows かえる, which sounds alike, with both
            // of its meanings.
            string page = app.Lookup("かいる", "Japanese", "Sound");
            StringAssert.Contains("<b>かえる</b>", page);
            StringAssert.Contains("to return", page);
            StringAssert.Contains("to change", page);
        }

        [Test]
        public void SentenceModeLinksEveryWordFound()
        {
            string page = app.Lookup("日本のお茶を飲みました", "Japanese", "Sentence");
            foreach (string word in new[] { "日本", "お茶", "飲みました" })
                StringAssert.Contains("Lookup('ByText','" + word + "')", page);
            // The particle を is found but gets no link; the test checks the prefix, so no link may
            // start with を.
            StringAssert.DoesNotContain("Lookup('ByText','を", page);
        }

        [Test]
        public void EnglishToJapaneseKeepsGlossesHoldingEveryWordButSkipWords()
        {
            // Only glosses holding every word stay: gloss 7 holds both words and gloss 6 does not.
            string page = app.Lookup("tea ceremony");
            StringAssert.Contains("Lookup('ByGlossID','7')", page);
            StringAssert.DoesNotContain("Lookup('ByGlossID','6')", page);
            // "the" is a skip word, so gloss 4 stays without it, while gloss 3 still drops out.
            page = app.Lookup("the water");
            StringAssert.Contains("Lookup('ByGlossID','4')", page);
            StringAssert.DoesNotContain("Lookup('ByGlossID','3')", page);
            // No gloss holds all three words, so no gloss link appears at all.
            StringAssert.DoesNotContain("Lookup('ByGlossID'", app.Lookup("water tea ceremony"));
        }

        [Test]
        public void ChineseNormalShowsTheWordOrOffersToAddIt()
        {
            string page = app.Lookup("日本", "Chinese");
            StringAssert.Contains("ri4 ben3", page);
            StringAssert.Contains("Japan", page);
            page = app.Lookup("我", "Chinese");
            // A missing word gives a notice and a link to add it; ChineseMeaningsAndWordsAdded
            // follows such a link for 狗.
            StringAssert.Contains("Dictionary does not contain a definition for 我", page);
            StringAssert.Contains("Add 我 to dictionary", page);
        }

        [Test]
        public void ChineseSentenceShowsEveryWordFound()
        {
            string page = app.Lookup("我喝水", "Chinese", "Sentence");
            StringAssert.Contains("he1", page);
            StringAssert.Contains("shui3", page);
            // In Sentence mode, 我 has no entry, yet the page carries no missing-word notice.
            StringAssert.DoesNotContain("Dictionary does not contain", page);
        }

        [Test]
        public void EnglishToChineseFindsWordsByMeaning()
        {
            string page = app.Lookup("to drink", "Chinese");
            StringAssert.Contains("喝", page);
            StringAssert.DoesNotContain("水", page);
        }

        [Test]
        public void ChineseSoundModeIsNotSupported()
        {
            StringAssert.Contains("Chinese lookup by sound is not supported in this version", app.Lookup("水", "Chinese", "Sound"));
        }

        [Test]
        public void DetailPagesOfEntryKanjiNameAndGloss()
        {
            string page = app.Lookup("水");
            // One entry page carries its kanji link, reading, Chinese reading, part of speech,
            // cross-reference link, note and example.
            foreach (string part in new[] { "Lookup('ByKanjiID','4')", "みず", "Chinese: 水 (shui3)", "noun (common) (futsuumeishi)",
                "Lookup('ByEntryID','3')\">冷たい", "Cold water; hot water is お湯.", "水を飲む。 To drink water." })
                StringAssert.Contains(part, page);

            // Clicking the kanji opens its kanji page, which lists the entry it belongs to.
            page = app.Click("水");
            StringAssert.Contains("Chinese Pronunciations: </i>shui3", page);
            StringAssert.Contains("Lookup('ByEntryID','4')\">水</a> みず", page);

            app.Lookup("田中");
            page = app.Click("田");
            StringAssert.Contains("Names:", page);
            // From the kanji page of 田, the name 田中 leads to a name page with its reading and
            // meaning.
            page = app.Click("田中");
            StringAssert.Contains("たなか", page);
            StringAssert.Contains("Tanaka surname", page);

            app.Lookup("水");
            // Clicking a gloss opens the gloss page, which again shows the Chinese form of 水.
            page = app.Click("water");
            StringAssert.Contains("Chinese: 水 (shui3)", page);
        }

        [Test]
        public void BackAndForwardWithTypingAsOneStep()
        {
            app.Lookup("tea");
            // These three Type calls make one history step, so two Backs from the gloss page skip
            // に and にほ and land on the tea lookup.
            app.Type("に");
            app.Type("にほ");
            app.Type("にほん");
            string entry = app.Page;
            string gloss = app.Click("Japan");
            app.Press("BackButton_Click");
            Assert.AreEqual(entry, app.Page);
            app.Press("BackButton_Click");
            Assert.AreEqual("tea", app.Read("lookupTextBox", "Text"));
            app.Press("ForwardButton_Click");
            Assert.AreEqual(entry, app.Page);
            app.Press("ForwardButton_Click");
            Assert.AreEqual(gloss, app.Page);
        }

        [Test]
        public void VocabListInBothLanguages()
        {
            app.Lookup("水");
            // Adding flips the link to its remove form.
            StringAssert.Contains("remove from vocab", app.Click("add to vocab"));
            app.Press("linkMyVocabList_LinkClicked");
            string page = app.Page;
            // With one entry in the list it is shown in full, with its see also part.
            StringAssert.Contains("see also:", page);

            // Entries 1, 2, 3, 5 and 6 join 水, so the list becomes an index of six links and loses
            // the see also part.
            foreach (int entry in new[] { 1, 2, 3, 5, 6 })
                app.Follow("javascript:window.external.VocabEntryAddRemove(" + entry + ")");
            app.Press("linkMyVocabList_LinkClicked");
            page = app.Page;
            StringAssert.DoesNotContain("see also:", page);
            foreach (string writing in new[] { "食べる", "飲む", "冷たい", "日本", "お茶" })
                StringAssert.Contains("\">" + writing + "</a>", page);

            app.Follow("javascript:window.external.Lookup('ByEntryID','6')");
            // Removing entry 6 flips its link back to the add form.
            StringAssert.Contains("add to vocab", app.Click("remove from vocab"));

            app.Lookup("茶", "Chinese");
            StringAssert.Contains("remove from vocab", app.Click("add to vocab"));
            app.Press("linkMyVocabList_LinkClicked");
            page = app.Page;
            // The list shows the Chinese word as well, with its reading and meaning.
            StringAssert.Contains("cha2", page);
            StringAssert.Contains("tea", page);
            app.Choose("Japanese", "Normal");
        }

        [Test]
        public void NotesExamplesAndCrossReferencesAddedThroughTheirForms()
        {
            // Adds a note, an example and a cross-reference to sense 5. All three Follow calls
            // check the page read here, which still offers every link.
            string page = app.Lookup("日本");
            Follow(page, "AddTextToSense('5','info')");
            Home.Press(Dialog<AddTextForm>("textBox", "said of the country"), "okButton");
            Follow(page, "AddTextToSense('5','ex')");
            Home.Press(Dialog<AddTextForm>("textBox", "日本に帰る。"), "okButton");
            Follow(page, "AddXRefToSense('5')");
            // The cross-reference is found by the reading おちゃ, then its sense is picked by the
            // exact text tea.
            AddXrefForm xref = Dialog<AddXrefForm>("wordBox", "おちゃ");
            Home.Press(xref, "findButton");
            Home.On(xref, () => ((ListBox)Home.Find(xref, "senseList")).SelectedIndex = ((ListBox)Home.Find(xref, "senseList")).FindStringExact("tea"));
            Home.Press(xref, "okButton");

            app.Follow("javascript:window.external.Lookup('ByEntryID','5')");
            page = app.Page;
            StringAssert.Contains("said of the country", page);
            StringAssert.Contains("日本に帰る。", page);
            // The cross-reference shows both ways: entry 5 links to お茶, and entry 6 links back to
            // 日本.
            StringAssert.Contains("Lookup('ByEntryID','6')\">お茶", page);
            app.Follow("javascript:window.external.Lookup('ByEntryID','6')");
            StringAssert.Contains("Lookup('ByEntryID','5')\">日本", app.Page);
        }

        [Test]
        public void ChineseMeaningsAndWordsAdded()
        {
            // Adds a meaning to Chinese word 3, then looks the word up again to see it.
            Follow(app.Lookup("茶", "Chinese"), "CAddTextToWord('3')");
            Home.Press(Dialog<AddTextForm>("textBox", "green tea"), "okButton");
            app.Type("");
            StringAssert.Contains("green tea", app.Lookup("茶", "Chinese"));

            app.Lookup("狗", "Chinese");
            // Follows the add link that a missing word offers, and gives the new word its reading.
            app.Click("Add 狗 to dictionary");
            Home.Press(Dialog<AddTextForm>("textBox", "gou3"), "okButton");
            app.Type("");
            StringAssert.Contains("gou3", app.Lookup("狗", "Chinese"));
            app.Choose("Japanese", "Normal");
        }

        [Test]
        public void AboutPage()
        {
            app.Press("linkAbout_LinkClicked");
            StringAssert.Contains("A Japanese and Chinese dictionary.", app.Page);
        }

        [Test]
        public void EditEntrySavesPartsOfSpeech()
        {
            app.Follow("javascript:window.external.EditByEntryID('2')");
            // The box takes one part of speech per line: two lines here.
            Home.Press(Dialog<EntryEditForm>("posBox2", "Godan verb with `mu' ending\nintransitive verb"), "saveButton");
            app.Follow("javascript:window.external.Lookup('ByEntryID','2')");
            StringAssert.Contains("intransitive verb", app.Page);
            // The lookbehind lets intransitive verb through but fails the test on a bare
            // transitive verb.
            Assert.IsFalse(Regex.IsMatch(app.Page, "(?<!in)transitive verb"));
            string file = Path.Combine(Home.UserFolder, "JapaneseDictionary.mdb");
            // Sense 2 ends with two changelog rows; the message names them as only the difference.
            Assert.AreEqual(2, Home.Scalar(file, "SELECT COUNT(*) FROM changelog_sense_partofspeech WHERE sense_id=@sense_id", 2), "only the difference");
        }
    }
}
