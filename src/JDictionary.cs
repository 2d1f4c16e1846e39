/*
 * Answers dictionary queries against an OLE DB database through commands that InitCommands builds
 * once per instance; every lookup reuses them after clearing and rebinding their parameters. The
 * With... methods pass each result row's columns to a caller delegate. The Lookup... methods fill
 * a caller-owned Dictionary<int,int> that is used as a set, with key equal to value, and the
 * Exists... methods stop at the first row found. Conjugated lookups first expand the input through
 * ReverseConjugator, then query each form restricted to the part-of-speech text from PosMap.
 * Notes, examples and cross references are inserted as rows whose change-log entries sync later
 * sends one by one to a web service, and Load carries vocab rows and those logged rows from one
 * database into another.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace JapaneseTool
{
    /**
     * This class is a wrapper around the dictionary parts of the Japanese Tool database (dictionary, example sentences, user vocab lists)
     */
    public class JDictionary : Dict
    {
        /// <summary>
        /// File name used by the parameterless constructor and by Load; the same name is passed to
        /// MaybeCopyDatabaseToUserFolder and to the base constructor.
        /// </summary>
        private const string dbname = "JapaneseDictionary.mdb";

        /// <summary>
        /// Wraps an already open connection; Load uses this to run queries against two databases at
        /// once.
        /// </summary>
        public JDictionary(OleDbConnection conn) : base(conn)
        {
            // Every query method relies on the command fields set here, so each constructor must
            // call InitCommands before any lookup runs.
            InitCommands();
        }

        public JDictionary() : base(dbname, true)
        {
            InitCommands();
        }

        /// <summary>
        /// The OLE DB provider binds parameters by position, not by name, so the order of the
        /// AddWithValue calls in each method must follow the order of the @ placeholders in its SQL
        /// text.
        /// </summary>
        private void InitCommands()
        {

            // Both directions through kanji_composition: the first returns the kanji contained in
            // @kanjiid, the second returns the kanji that contain it.
            select_subkanji_by_kanjiid_cmd = CreateCmd("SELECT kanji_id_contained FROM kanji_composition WHERE kanji_id_containing=@kanjiid");
            select_superkanji_by_kanjiid_cmd = CreateCmd("SELECT kanji_id_containing FROM kanji_composition WHERE kanji_id_contained=@kanjiid");

            select_entryid_by_kanjiid_cmd = CreateCmd("SELECT entry_kanji.entry_id FROM entry_kanji WHERE entry_kanji.kanji_id=@kanjiid");
            select_kanjiid_by_kanji_cmd = CreateCmd("SELECT kanji.kanji_id FROM kanji WHERE kanji.kanji=@kanji");

            select_writingid_by_writing_cmd = CreateCmd("SELECT writing_id FROM entry_writing WHERE keb=@kanji");

            // The joins yield one row per matching sense, so a writing_id can come back several
            // times; its caller stores ids through the indexer, which keeps each one once.
            select_writingid_by_writing_and_pos_cmd = CreateCmd("SELECT entry_writing.writing_id " +
                " FROM ((entry INNER JOIN entry_writing ON entry.entry_id = entry_writing.entry_id)" +
                " INNER JOIN entry_sense ON entry.entry_id = entry_sense.entry_id)" +
                " INNER JOIN sense_partofspeech ON entry_sense.sense_id = sense_partofspeech.sense_id" +
                " WHERE entry_writing.keb=@kanji AND sense_partofspeech.pos=@pos");

            // Has no DISTINCT, unlike the reading query below. LookupEntryIDsByKanjiOrReading
            // stores repeated entry ids once.
            select_entryid_by_writing_cmd = CreateCmd("SELECT entry_id FROM entry_writing WHERE keb=@kanji");
            select_entryid_by_reading_cmd = CreateCmd("SELECT DISTINCT entry_id FROM entry_reading WHERE reb=@reading");

            // Matches entries that have a writing equal to @kanji and at least one sense whose pos
            // text equals @pos exactly, so @pos must be the full string PosMap returns.
            select_entryid_by_writing_and_pos_cmd = CreateCmd("SELECT DISTINCT entry_writing.entry_id" +
            " FROM ((entry INNER JOIN entry_writing ON entry.entry_id = entry_writing.entry_id)" +
            " INNER JOIN entry_sense ON entry.entry_id = entry_sense.entry_id)" +
            " INNER JOIN sense_partofspeech ON entry_sense.sense_id = sense_partofspeech.sense_id" +
            " WHERE entry_writing.keb=@kanji AND sense_partofspeech.pos=@pos");

            // Same restriction as the writing query above, but on readings (reb) instead of kanji
            // writings.
            select_entryid_by_reading_and_pos_cmd = CreateCmd("SELECT DISTINCT entry_reading.entry_id" +
            " FROM ((entry INNER JOIN entry_reading ON entry.entry_id = entry_reading.entry_id)" +
            " INNER JOIN entry_sense ON entry.entry_id = entry_sense.entry_id)" +
            " INNER JOIN sense_partofspeech ON entry_sense.sense_id = sense_partofspeech.sense_id" +
            " WHERE entry_reading.reb=@reading AND sense_partofspeech.pos=@pos");

            // Columns come back as text first and id second; WithWritingsOf and WithReadingsOf
            // read them in that order.
            select_writing_by_entryid_cmd = CreateCmd("SELECT keb, writing_id FROM entry_writing WHERE entry_id=@entry_id");
            select_reading_by_entryid_cmd = CreateCmd("SELECT reb, reading_id FROM entry_reading WHERE entry_id=@entry_id");

            select_sense_by_entryid_cmd = CreateCmd("SELECT sense_id FROM entry_sense WHERE entry_id=@entry_id");
            // DISTINCT rows of (sense_id, gloss, gloss_id) across every sense of the entry; a
            // gloss shared by two senses appears once per sense.
            select_gloss_by_entryid_cmd = CreateCmd("SELECT DISTINCT sense_gloss.sense_id, gloss.gloss, gloss.gloss_id" +
                                                    " FROM gloss INNER JOIN (entry_sense INNER JOIN sense_gloss ON sense_gloss.sense_id=entry_sense.sense_id) ON gloss.gloss_id = sense_gloss.gloss_id WHERE entry_sense.entry_id=@entry_id");
            // Sorted by sense_id so that all parts of speech of one sense reach the callback
            // together.
            select_pos_by_entryid_cmd = CreateCmd("SELECT sense_partofspeech.sense_id, sense_partofspeech.pos FROM sense_partofspeech INNER JOIN entry_sense ON sense_partofspeech.sense_id=entry_sense.sense_id WHERE entry_sense.entry_id=@entry_id ORDER BY sense_partofspeech.sense_id");
            select_name_entryid_by_writing_cmd = CreateCmd("SELECT entry_id FROM name_entry_kanji WHERE keb=@kanji");
            select_name_entryid_by_reading_cmd = CreateCmd("SELECT DISTINCT entry_id FROM name_entry_reading WHERE reb=@reading");
            // The link table maps a name writing's kanji_id to a dictionary kanji id, so this
            // finds every name entry whose writing contains the given kanji, together with that
            // whole writing.
            select_name_entryid_by_kanji_cmd = CreateCmd("SELECT name_entry_kanji.entry_id, name_entry_kanji.keb FROM name_entry_kanji INNER JOIN name_entry_kanji_kanji ON name_entry_kanji.kanji_id = name_entry_kanji_kanji.name_kanji_id WHERE name_entry_kanji_kanji.kanji_id=@kanjiid");

            // Despite the names, there is no LIKE: a gloss matches only when one of its indexed
            // words equals the parameter exactly. The row gives entry, sense, gloss id, gloss text
            // and the one-word flag.
            select_sense_gloss_like_cmd = CreateCmd("SELECT entry_sense.entry_id, entry_sense.sense_id, gloss.gloss_id, gloss.gloss, gloss_word.is_one_word_gloss FROM ((gloss INNER JOIN gloss_word ON gloss.gloss_id = gloss_word.gloss_id) INNER JOIN (entry_sense INNER JOIN sense_gloss ON entry_sense.sense_id = sense_gloss.sense_id) ON gloss.gloss_id = sense_gloss.gloss_id) INNER JOIN word ON gloss_word.word_id = word.word_id WHERE (((word.word)=@glossubtext)) ORDER BY gloss_word.is_one_word_gloss");

            select_gloss_by_senseid_cmd = CreateCmd("SELECT DISTINCT gloss.gloss, gloss.gloss_id FROM gloss INNER JOIN sense_gloss ON gloss.gloss_id = sense_gloss.gloss_id WHERE sense_gloss.sense_id=@sense_id");
            // Same word match as above but without the sense join, so each gloss is returned once
            // per matching word link rather than once per sense.
            select_gloss_like_cmd = CreateCmd("SELECT gloss.gloss_id, gloss.gloss, gloss_word.is_one_word_gloss FROM (gloss INNER JOIN gloss_word ON gloss.gloss_id = gloss_word.gloss_id) INNER JOIN word ON gloss_word.word_id = word.word_id WHERE (((word.word)=@glossubtext)) ORDER BY gloss_word.is_one_word_gloss");

            select_entries_by_gloss = CreateCmd("SELECT entry_sense.entry_id FROM entry_sense INNER JOIN sense_gloss ON entry_sense.sense_id = sense_gloss.sense_id WHERE sense_gloss.gloss_id=@glossid");

            // sense_crossreference is read from sense_id_1 toward sense_id_2, and the entry
            // returned is the one owning sense_id_2. Because AddCrossReference stores both
            // directions, either sense finds the other.
            select_xrefs_by_sense = CreateCmd("SELECT entry_sense.entry_id FROM entry_sense INNER JOIN sense_crossreference ON entry_sense.sense_id = sense_crossreference.sense_id_2 WHERE sense_crossreference.sense_id_1=@sense_id");

            // Has no parameter; returns every writing of every entry listed in vocab_entry, one
            // row per writing.
            select_writings_in_vocablist = CreateCmd("SELECT entry_writing.keb, entry_writing.writing_id FROM entry_writing INNER JOIN vocab_entry ON vocab_entry.entry_id = entry_writing.entry_id");
        }

        /// <summary>
        /// The callback gets keb and writing_id. With a null doEntry the rows are still read, and
        /// the result of With is still returned.
        /// </summary>
        public bool WithWritingsInVocabList(HasElements doHasElements, WritingReader doEntry)
        {
            return With(select_writings_in_vocablist, doHasElements,
                delegate(OleDbDataReader reader)
                {
                    if (doEntry != null)
                        doEntry(reader.GetString(0), reader.GetInt32(1));
                });
        }

        /// <summary>
        /// A vocab list row holds only its key, the entry_id; equality and hashing use that id
        /// alone.
        /// </summary>
        [AttributeTable("vocab_entry", "entry_id")]
        public class VocabEntry : DBRow
        {
            public override bool Equals(object obj)
            {
                if (obj is VocabEntry)
                {
                    VocabEntry v = (VocabEntry)obj;
                    // Two rows are equal only if both ids are null, or both have a value and the
                    // values match. For example, null and 0 differ because HasValue differs, even
                    // though GetValueOrDefault gives 0 for both.
                    return v.id.GetValueOrDefault() == id.GetValueOrDefault() && v.id.HasValue == id.HasValue;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// A null id hashes to 0, the same as id 0; that is allowed because Equals still tells
            /// the two apart.
            /// </summary>
            public override int GetHashCode()
            {
                return id.GetHashCode();
            }

            public override string ToString()
            {
                // Concatenating a null nullable int yields an empty string, so a row without an id
                // prints as "".
                return "" + id;
            }
        }

        /// <summary>
        /// Each row class names its table and key column in AttributeTable; the key is set through
        /// the inherited id, as AddNote does with sense_id, and each AttributeColumn field maps the
        /// named column.
        /// </summary>
        [AttributeTable("sense_misc", "sense_id")]
        public class SenseMisc : SingleColumnDBRow
        {
            [AttributeColumn("misc")]
            public string misc;
        }

        [AttributeTable("sense_partofspeech", "sense_id")]
        public class SensePartOfSpeech : SingleColumnDBRow
        {
            [AttributeColumn("pos")]
            public string pos;
        }

        /// <summary>
        /// id holds sense_id_1 and xref holds sense_id_2; a pair entered through AddCrossReference
        /// exists as two rows, one in each direction.
        /// </summary>
        [AttributeTable("sense_crossreference", "sense_id_1")]
        public class SenseCrossReference : SingleColumnDBRow
        {
            [AttributeColumn("sense_id_2")]
            public int xref;
        }

        [AttributeTable("sense_gloss", "sense_id")]
        public class SenseGloss : SingleColumnDBRow
        {
            [AttributeColumn("gloss_id")]
            public int gloss_id;
        }

        [AttributeTable("sense_info", "sense_id")]
        public class SenseInfo : SingleColumnDBRow
        {
            [AttributeColumn("info")]
            public string info;
        }

        [AttributeTable("sense_example", "sense_id")]
        public class SenseExample : SingleColumnDBRow
        {
            [AttributeColumn("example")]
            public string ex;
        }

        [AttributeTable("entry_sense", "entry_id")]
        public class EntrySense : DBRow
        {
            [AttributeColumn("sense_id")]
            public int senseid;
        }

        [AttributeTable("kanji", "kanji_id")]
        public class Kanji : SingleColumnDBRow
        {
            [AttributeColumn("kanji")]
            public string kanji;
        }

        [AttributeTable("kanji_note", "kanji_id")]
        public class KanjiNote : SingleColumnDBRow
        {
            [AttributeColumn("notes")]
            public string notes;
        }

        [AttributeTable("kanji_pronunciation", "kanji_id")]
        public class KanjiPronunciation : SingleColumnDBRow
        {
            [AttributeColumn("kanji_pronunciation")]
            public string pronunciation;
        }

        [AttributeTable("entry_writing", "entry_id")]
        public class EntryWriting : DBRow
        {
            /// <summary>
            /// Nullable so that a row can exist before its writing_id is known.
            /// </summary>
            [AttributeColumn("writing_id")]
            public int? writingID;
            [AttributeColumn("keb")]
            public string writing;
        }

        [AttributeTable("entry_reading", "entry_id")]
        public class EntryReading : DBRow
        {
            [AttributeColumn("reading_id")]
            public int? readingID;
            [AttributeColumn("reb")]
            public string reading;
        }

        [AttributeTable("entry_language", "entry_id")]
        public class EntryLanguage : SingleColumnDBRow
        {
            [AttributeColumn("lang")]
            public string lang;
        }

        [AttributeTable("entry_etymology", "entry_id")]
        public class EntryEtymology : SingleColumnDBRow
        {
            [AttributeColumn("etymology")]
            public string etymology;
        }

        [AttributeTable("name_entry_translation", "entry_id")]
        public class NameTranslation : DBRow
        {
            [AttributeColumn("translation_id")]
            public int translationid;
        }

        [AttributeTable("name_translation_type", "translation_id")]
        public class NameTranslationType : SingleColumnDBRow
        {
            [AttributeColumn("nametype")]
            public string nametype;
        }

        [AttributeTable("name_translation_value", "translation_id")]
        public class NameTranslationValue : SingleColumnDBRow
        {
            [AttributeColumn("name_value")]
            public string name;
        }

        /// <summary>
        /// kanjiID is the key that name_entry_kanji_kanji joins on.
        /// </summary>
        [AttributeTable("name_entry_kanji", "entry_id")]
        public class NameEntryWriting : DBRow
        {
            [AttributeColumn("kanji_id")]
            public int? kanjiID;
            [AttributeColumn("keb")]
            public string writing;
        }

        [AttributeTable("name_entry_reading", "entry_id")]
        public class NameEntryReading : DBRow
        {
            [AttributeColumn("reading_id")]
            public int? readingID;
            [AttributeColumn("reb")]
            public string reading;
        }

        /// <summary>
        /// These command objects are shared across calls. Each method clears and refills a
        /// command's Parameters before running it, so a command always carries only the values of
        /// the latest call. Several Exists and Lookup methods reuse the same command.
        /// </summary>
        private System.Data.OleDb.OleDbCommand select_subkanji_by_kanjiid_cmd;
        private System.Data.OleDb.OleDbCommand select_superkanji_by_kanjiid_cmd;
        private System.Data.OleDb.OleDbCommand select_entryid_by_kanjiid_cmd;
        private System.Data.OleDb.OleDbCommand select_kanjiid_by_kanji_cmd;
        private System.Data.OleDb.OleDbCommand select_writingid_by_writing_cmd;
        private System.Data.OleDb.OleDbCommand select_writingid_by_writing_and_pos_cmd;
        private System.Data.OleDb.OleDbCommand select_entryid_by_writing_cmd;
        private System.Data.OleDb.OleDbCommand select_entryid_by_reading_cmd;
        private System.Data.OleDb.OleDbCommand select_entryid_by_writing_and_pos_cmd;
        private System.Data.OleDb.OleDbCommand select_entryid_by_reading_and_pos_cmd;
        private System.Data.OleDb.OleDbCommand select_writing_by_entryid_cmd;
        private System.Data.OleDb.OleDbCommand select_reading_by_entryid_cmd;
        private System.Data.OleDb.OleDbCommand select_sense_by_entryid_cmd;
        private System.Data.OleDb.OleDbCommand select_gloss_by_entryid_cmd;
        private System.Data.OleDb.OleDbCommand select_pos_by_entryid_cmd;
        private System.Data.OleDb.OleDbCommand select_name_entryid_by_writing_cmd;
        private System.Data.OleDb.OleDbCommand select_name_entryid_by_reading_cmd;
        private System.Data.OleDb.OleDbCommand select_name_entryid_by_kanji_cmd;
        private System.Data.OleDb.OleDbCommand select_sense_gloss_like_cmd;
        private System.Data.OleDb.OleDbCommand select_gloss_by_senseid_cmd;
        private System.Data.OleDb.OleDbCommand select_gloss_like_cmd;

        private System.Data.OleDb.OleDbCommand select_entries_by_gloss;
        private System.Data.OleDb.OleDbCommand select_xrefs_by_sense;
        private System.Data.OleDb.OleDbCommand select_writings_in_vocablist;

        /// <summary>
        /// Row callbacks that receive the columns each With... method reads; GlossReader2 also
        /// carries a one-word flag, which only WithGlossesLike fills from the database.
        /// </summary>
        public delegate void WritingReader(string kanji, int writing_id);
        public delegate void ReadingReader(string reading, int reading_id);
        public delegate void SenseReader(int sense_id);
        public delegate void GlossReader(int entry_id, int sense_id, int gloss_id, string gloss);
        public delegate void GlossReader2(int gloss_id, string gloss, bool isSingleWordGloss);
        public delegate void GlossFullReader(string gloss, string lang);
        public delegate void POSReader(int sense_id, string pos);
        public delegate void EntryReader(int entry_id);
        public delegate void NameEntryReader(int entry_id, string writing);

        /// <summary>
        /// Reports each entry linked to the kanji in entry_kanji; the query has no DISTINCT, so
        /// repeated links give repeated callbacks.
        /// </summary>
        public bool WithEntriesOfKanji(int kanji_id, HasElements doHasElements, EntryReader doEntry)
        {
            select_entryid_by_kanjiid_cmd.Parameters.Clear();
            select_entryid_by_kanjiid_cmd.Parameters.AddWithValue("@kanji_id", kanji_id);

            return With(select_entryid_by_kanjiid_cmd, doHasElements,
            delegate(OleDbDataReader reader)
            {
                if (doEntry != null)
                    doEntry(reader.GetInt32(0));
            });
        }

        /// <summary>
        /// Passes the name entry id and its full writing; an entry with several writings containing
        /// the kanji is reported once per writing.
        /// </summary>
        public bool WithNameEntriesOfKanji(int kanji_id, HasElements doHasElements, NameEntryReader doEntry)
        {
            select_name_entryid_by_kanji_cmd.Parameters.Clear();
            select_name_entryid_by_kanji_cmd.Parameters.AddWithValue("@kanji_id", kanji_id);

            return With(select_name_entryid_by_kanji_cmd, doHasElements,
            delegate(OleDbDataReader reader)
            {
                if (doEntry != null)
                    doEntry(reader.GetInt32(0), reader.GetString(1));
            });
        }

        /// <summary>
        /// Calls doKanji with each writing's text and writing_id for the entry.
        /// </summary>
        public bool WithWritingsOf(int entry_id, HasElements doHasElements, WritingReader doKanji)
        {
            select_writing_by_entryid_cmd.Parameters.Clear();
            select_writing_by_entryid_cmd.Parameters.AddWithValue("@entry_id", entry_id);

            return With(select_writing_by_entryid_cmd, doHasElements,
            delegate(OleDbDataReader reader)
            {
                if (doKanji != null)
                    doKanji(reader.GetString(0), reader.GetInt32(1));
            });
        }

        /// <summary>
        /// Calls doReading with each reading's text and reading_id for the entry.
        /// </summary>
        public bool WithReadingsOf(int entry_id, HasElements doHasElements, ReadingReader doReading)
        {
            select_reading_by_entryid_cmd.Parameters.Clear();
            select_reading_by_entryid_cmd.Parameters.AddWithValue("@entry_id", entry_id);

            return With(select_reading_by_entryid_cmd, doHasElements,
            delegate(OleDbDataReader reader)
            {
                if (doReading != null)
                    doReading(reader.GetString(0), reader.GetInt32(1));
            });
        }

        /// <summary>
        /// Calls doSense with each sense_id of the entry, in the order the query returns them.
        /// </summary>
        public bool WithSensesOf(int entry_id, HasElements doHasElements, SenseReader doSense)
        {
            select_sense_by_entryid_cmd.Parameters.Clear();
            select_sense_by_entryid_cmd.Parameters.AddWithValue("@entry_id", entry_id);
            return With(select_sense_by_entryid_cmd, doHasElements,
            delegate(OleDbDataReader reader)
            {
                if (doSense != null)
                    doSense(reader.GetInt32(0));
            });
        }

        /// <summary>
        /// Both columns are read even when doPOS is null, so a null pos value would fail in
        /// GetString whether or not a callback is given.
        /// </summary>
        public bool WithPOSOf(int entry_id, HasElements doHasElements, POSReader doPOS)
        {
            select_pos_by_entryid_cmd.Parameters.Clear();
            select_pos_by_entryid_cmd.Parameters.AddWithValue("@entry_id", entry_id);
            return With(select_pos_by_entryid_cmd, doHasElements,
                    delegate(OleDbDataReader reader)
                    {
                        int sense_id = reader.GetInt32(0);
                        string pos = reader.GetString(1);
                        if (doPOS != null)
                            doPOS(sense_id, pos);
                    });
        }

        /// <summary>
        /// entry_id is not a column of this query; the argument itself is passed back to the
        /// callback with each gloss row.
        /// </summary>
        public bool WithGlossesOfEntry(int entry_id, HasElements doHasElements, GlossReader doGloss)
        {
            select_gloss_by_entryid_cmd.Parameters.Clear();
            select_gloss_by_entryid_cmd.Parameters.AddWithValue("@entry_id", entry_id);
            return With(select_gloss_by_entryid_cmd, doHasElements,
                    delegate(OleDbDataReader reader)
                    {
                        int sense_id = reader.GetInt32(0);
                        string gloss = reader.GetString(1);
                        int gloss_id = reader.GetInt32(2);
                        if (doGloss != null)
                            doGloss(entry_id, sense_id, gloss_id, gloss);
                    });
        }

        /// <summary>
        /// The sense query does not select the one-word flag, so false is passed as
        /// isSingleWordGloss for every row.
        /// </summary>
        public bool WithGlossesOfSense(int sense_id, HasElements doHasElements, GlossReader2 doGloss)
        {
            select_gloss_by_senseid_cmd.Parameters.Clear();
            select_gloss_by_senseid_cmd.Parameters.AddWithValue("@sense_id", sense_id);
            return With(select_gloss_by_senseid_cmd, doHasElements,
                    delegate(OleDbDataReader reader)
                    {
                        string gloss = reader.GetString(0);
                        int gloss_id = reader.GetInt32(1);
                        if (doGloss != null)
                            doGloss(gloss_id, gloss, false);
                    });
        }

        /// <summary>
        /// Whole-word match on text through the word index; the callback receives the gloss id, the
        /// gloss text and its one-word flag.
        /// </summary>
        public bool WithGlossesLike(string text, HasElements doHasElements, GlossReader2 doGloss)
        {
            select_gloss_like_cmd.Parameters.Clear();
            select_gloss_like_cmd.Parameters.AddWithValue("@glosssubtext", text);
            return With(select_gloss_like_cmd, doHasElements,
                    delegate(OleDbDataReader reader)
                    {
                        int gloss_id = reader.GetInt32(0);
                        string gloss = reader.GetString(1);
                        bool isSingleWordGloss = reader.GetBoolean(2);
                        if (doGloss != null)
                            doGloss(gloss_id, gloss, isSingleWordGloss);
                    });
        }

        /// <summary>
        /// Lists the entry of every sense that uses the gloss; an entry with two such senses is
        /// reported twice.
        /// </summary>
        public bool WithEntriesByGloss(int glossid, HasElements doHasElements, EntryReader doEntry)
        {
            select_entries_by_gloss.Parameters.Clear();
            select_entries_by_gloss.Parameters.AddWithValue("@glossid", glossid);
            return With(select_entries_by_gloss, doHasElements,
                    delegate(OleDbDataReader reader)
                    {
                        int entry_id = reader.GetInt32(0);
                        if (doEntry != null)
                            doEntry(entry_id);
                    });
        }

        /// <summary>
        /// Given one sense, reports the entry owning each cross-referenced sense.
        /// </summary>
        public bool WithEntriesByXref(int senseid, HasElements doHasElements, EntryReader doEntry)
        {
            select_xrefs_by_sense.Parameters.Clear();
            select_xrefs_by_sense.Parameters.AddWithValue("@sense_id", senseid);
            return With(select_xrefs_by_sense, doHasElements,
                    delegate(OleDbDataReader reader)
                    {
                        int entry_id = reader.GetInt32(0);
                        if (doEntry != null)
                            doEntry(entry_id);
                    });
        }

        /// <summary>
        /// Overload keyed on the delegate type: with a GlossReader the sense-level query runs,
        /// giving entry and sense ids for each matching gloss.
        /// </summary>
        public bool WithGlossesLike(string text, HasElements doHasElements, GlossReader doGloss)
        {
            select_sense_gloss_like_cmd.Parameters.Clear();
            select_sense_gloss_like_cmd.Parameters.AddWithValue("@glosssubtext", text);
            return With(select_sense_gloss_like_cmd, doHasElements,
                    delegate(OleDbDataReader reader)
                    {
                        int entry_id = reader.GetInt32(0);
                        int sense_id = reader.GetInt32(1);
                        int gloss_id = reader.GetInt32(2);
                        string gloss = reader.GetString(3);
                        bool isOneGloss = reader.GetBoolean(4);
                        if (doGloss != null)
                            doGloss(entry_id, sense_id, gloss_id, gloss);
                    });
        }
        
        /// <summary>
        /// Returns the kanji_id of the first row whose kanji equals the character, or null when no
        /// row matches; the finally block closes the reader on both return paths and on exceptions.
        /// </summary>
        public int? LookupKanjiIDByKanji(char kanji)
        {
            select_kanjiid_by_kanji_cmd.Parameters.Clear();
            select_kanjiid_by_kanji_cmd.Parameters.AddWithValue("@kanji", kanji);

            OleDbDataReader reader = select_kanjiid_by_kanji_cmd.ExecuteReader();

            try
            {
                if (reader.Read())
                {
                    return reader.GetInt32(0);
                }
                else
                    return null;
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Reads the Kanji rows keyed by kanjiid and returns the text of the first one; it expects
        /// at least one row to exist.
        /// </summary>
        public string LookupKanjiByKanjiID(int kanjiid)
        {
            return readAllByID<Kanji>(kanjiid)[0].kanji;
        }

        //collect all entries corresponding to kanjiOrReading, after being conjugated
        public void LookupEntryIDsByConjugatedKanjiOrReading(string kanjiOrReading, Dictionary<int, int> conjugated_entry_id_set)
        {
            ReverseConjugator.FormSet forms = new ReverseConjugator.FormSet(kanjiOrReading);
            // Results accumulate in conjugated_entry_id_set across all forms. An entry reached by
            // two forms, or by both spelling and reading, is stored once.
            ReverseConjugator.conjugate(forms);

            // PosMap throws for POS values it does not list, including UNSPECIFIED, so such forms
            // must be filtered out here before the lookup.
            foreach (ReverseConjugator.Form f in forms.GetResults())
            {
                if (f.pos != ReverseConjugator.POS.UNSPECIFIED)
                    LookupEntryIDsByKanjiOrReadingWithPOSRestriction(conjugated_entry_id_set, f.s, PosMap(f.pos));
            }
        }

        //check if there exist a kanji or reading corresponding to kanjiOrReading, after being conjugated
        public bool ExistsByConjugatedKanjiOrReading(string kanjiOrReading)
        {
            // Only ReverseConjugator.conjugate is timed here; the database checks that follow
            // record their own time in time_in_lookup_pos.
            invocations_to_conjugation++;
            DateTime start = DateTime.Now;

            ReverseConjugator.FormSet forms = new ReverseConjugator.FormSet(kanjiOrReading);
            ReverseConjugator.conjugate(forms);

            DateTime end = DateTime.Now;

            // DateTime ticks are 100-nanosecond units, so a 3 ms conjugation adds 30000.
            time_in_conjugation += end.Ticks - start.Ticks;

            // Stops at the first form that has a match, so later forms are neither looked up nor
            // counted.
            foreach (ReverseConjugator.Form f in forms.GetResults())
            {
                if (f.pos != ReverseConjugator.POS.UNSPECIFIED && ExistsByKanjiOrReadingWithPOSRestriction(f.s, PosMap(f.pos)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Running totals in DateTime ticks and call counts. Nothing in this class resets them;
        /// they only grow while the instance lives.
        /// </summary>
        public long time_in_conjugation;
        public long invocations_to_conjugation;

        public long time_in_lookup_no_pos;
        public long time_in_lookup_pos;
        public long invocations_to_lookup_no_pos;
        public long invocations_to_lookup_pos;

 
        /// <summary>
        /// Fills writing_id_set with the writings that equal s and have a sense whose part of
        /// speech is pos. Storing through the indexer absorbs the repeated rows the join can
        /// produce.
        /// </summary>
        public void LookupWritingIDsByKanjiWithPOSRestriction(Dictionary<int, int> writing_id_set, string s, string pos)
        {
            select_writingid_by_writing_and_pos_cmd.Parameters.Clear();
            select_writingid_by_writing_and_pos_cmd.Parameters.AddWithValue("@kanji", s);
            select_writingid_by_writing_and_pos_cmd.Parameters.AddWithValue("@pos", pos);
            
            OleDbDataReader reader = select_writingid_by_writing_and_pos_cmd.ExecuteReader();
            while (reader.Read())
            {
                int writing_id = reader.GetInt32(0);
                writing_id_set[writing_id] = writing_id;
                
            }
            reader.Close();
        }

        /// <summary>
        /// Runs the spelling query and then the reading query into one set. Both use the indexer,
        /// so a key already present, including one from an earlier call with the same set, stays once.
        /// </summary>
        public void LookupEntryIDsByKanjiOrReadingWithPOSRestriction(Dictionary<int, int> entry_id_set, string s, string pos)
        {
            // Both commands receive their parameters before either runs; each reader is closed
            // before the next query starts.
            select_entryid_by_writing_and_pos_cmd.Parameters.Clear();
            select_entryid_by_writing_and_pos_cmd.Parameters.AddWithValue("@kanji", s);
            select_entryid_by_writing_and_pos_cmd.Parameters.AddWithValue("@pos", pos);

            select_entryid_by_reading_and_pos_cmd.Parameters.Clear();
            select_entryid_by_reading_and_pos_cmd.Parameters.AddWithValue("@reading", s);
            select_entryid_by_reading_and_pos_cmd.Parameters.AddWithValue("@pos", pos);
 
            {
                OleDbDataReader reader = select_entryid_by_writing_and_pos_cmd.ExecuteReader();
                while (reader.Read())
                {
                    int entry_id = reader.GetInt32(0);
                    entry_id_set[entry_id] = entry_id;

                }
                reader.Close();
            }

            {
                OleDbDataReader reader = select_entryid_by_reading_and_pos_cmd.ExecuteReader();
                while (reader.Read())
                {
                    int entry_id = reader.GetInt32(0);
                    entry_id_set[entry_id] = entry_id;

                }
                reader.Close();
            }
        }

        /// <summary>
        /// Same two queries as LookupEntryIDsByKanjiOrReadingWithPOSRestriction, but returns as
        /// soon as one row exists; the reading query runs only when the writing query found
        /// nothing.
        /// </summary>
        public bool ExistsByKanjiOrReadingWithPOSRestriction(string s, string pos)
        {
            invocations_to_lookup_pos++;
            DateTime start = DateTime.Now;

            OleDbDataReader reader_entry = null, reader_reading = null;

            try
            {
                select_entryid_by_writing_and_pos_cmd.Parameters.Clear();
                select_entryid_by_writing_and_pos_cmd.Parameters.AddWithValue("@kanji", s);
                select_entryid_by_writing_and_pos_cmd.Parameters.AddWithValue("@pos", pos);

                select_entryid_by_reading_and_pos_cmd.Parameters.Clear();
                select_entryid_by_reading_and_pos_cmd.Parameters.AddWithValue("@reading", s);
                select_entryid_by_reading_and_pos_cmd.Parameters.AddWithValue("@pos", pos);
 
                reader_entry = select_entryid_by_writing_and_pos_cmd.ExecuteReader();
                if (reader_entry.Read())
                    return true;

                reader_reading = select_entryid_by_reading_and_pos_cmd.ExecuteReader();
                if (reader_reading.Read())
                {
                    return true;
                }

                return false;
            }
            finally
            {
                // Whichever readers were opened are closed here, and elapsed time is added even on
                // the early return paths or when a query throws.
                if (reader_entry != null) 
                    reader_entry.Close();
                if (reader_reading != null)
                    reader_reading.Close();

                DateTime end = DateTime.Now;

                time_in_lookup_pos += end.Ticks - start.Ticks;
            }
        }

        /// <summary>
        /// Like LookupEntryIDsByConjugatedKanjiOrReading but collects writing ids and searches
        /// writings only, not readings.
        /// </summary>
        public void LookupWritingIDsByConjugatedKanji(string kanji, Dictionary<int, int> conjugated_writing_id_set)
        {
            ReverseConjugator.FormSet forms = new ReverseConjugator.FormSet(kanji);
            ReverseConjugator.conjugate(forms);

            foreach (ReverseConjugator.Form f in forms.GetResults())
            {
                if (f.pos != ReverseConjugator.POS.UNSPECIFIED)
                    LookupWritingIDsByKanjiWithPOSRestriction(conjugated_writing_id_set, f.s, PosMap(f.pos));
            }
        }

        /// <summary>
        /// Unlike the other lookups this uses Dictionary.Add, which throws ArgumentException when
        /// writing_id is already in the set, whether it came from an earlier call or a repeated
        /// row.
        /// </summary>
        public void LookupWritingIDsByKanji(Dictionary<int, int> writing_id_set, string s)
        {
            select_writingid_by_writing_cmd.Parameters.Clear();
            select_writingid_by_writing_cmd.Parameters.AddWithValue("@kanji", s);

            {
                OleDbDataReader reader = select_writingid_by_writing_cmd.ExecuteReader();
                while (reader.Read())
                {
                    int writing_id = reader.GetInt32(0);
                    writing_id_set.Add(writing_id, writing_id);

                }
                reader.Close();
            }
     }

        /// <summary>
        /// Unrestricted lookup by spelling and then by reading. Both use the indexer, so an id
        /// already in the set stays once.
        /// </summary>
        public void LookupEntryIDsByKanjiOrReading(Dictionary<int, int> entry_id_set, string s)
        {
            select_entryid_by_writing_cmd.Parameters.Clear();
            select_entryid_by_writing_cmd.Parameters.AddWithValue("@kanji", s);

            select_entryid_by_reading_cmd.Parameters.Clear();
            select_entryid_by_reading_cmd.Parameters.AddWithValue("@reading", s);

            {
                OleDbDataReader reader = select_entryid_by_writing_cmd.ExecuteReader();
                while (reader.Read())
                {
                    int entry_id = reader.GetInt32(0);
                    entry_id_set[entry_id] = entry_id;

                }
                reader.Close();
            }

            {
                OleDbDataReader reader = select_entryid_by_reading_cmd.ExecuteReader();
                while (reader.Read())
                {
                    int entry_id = reader.GetInt32(0);
                    entry_id_set[entry_id] = entry_id;

                }
                reader.Close();
            }
        }

        /// <summary>
        /// Same two-step pattern over the name tables, writings first and then readings; ids go
        /// through the indexer, so any id already in the set stays once.
        /// </summary>
        public void LookupNameIDsByKanjiOrReading(Dictionary<int, int> entry_id_set, string s)
        {
            select_name_entryid_by_writing_cmd.Parameters.Clear();
            select_name_entryid_by_writing_cmd.Parameters.AddWithValue("@kanji", s);

            select_name_entryid_by_reading_cmd.Parameters.Clear();
            select_name_entryid_by_reading_cmd.Parameters.AddWithValue("@reading", s);

            {
                OleDbDataReader reader = select_name_entryid_by_writing_cmd.ExecuteReader();
                while (reader.Read())
                {
                    int entry_id = reader.GetInt32(0);
                    entry_id_set[entry_id] = entry_id;

                }
                reader.Close();
            }

            {
                OleDbDataReader reader = select_name_entryid_by_reading_cmd.ExecuteReader();
                while (reader.Read())
                {
                    int entry_id = reader.GetInt32(0);
                    entry_id_set[entry_id] = entry_id;

                }
                reader.Close();
            }
        }


        /// <summary>
        /// Adds to the same no_pos counters as ExistsByKanjiOrReading, so those totals cover both
        /// name lookups and dictionary lookups.
        /// </summary>
        public bool ExistsByNameKanjiOrReading(string s)
        {
            invocations_to_lookup_no_pos++;
            DateTime start = DateTime.Now;

            OleDbDataReader reader_entry = null, reader_reading = null;

            try
            {
                select_name_entryid_by_writing_cmd.Parameters.Clear();
                select_name_entryid_by_writing_cmd.Parameters.AddWithValue("@kanji", s);

                select_name_entryid_by_reading_cmd.Parameters.Clear();
                select_name_entryid_by_reading_cmd.Parameters.AddWithValue("@reading", s);

                // Returns on the first name writing found; the reading query runs only when no
                // writing matched.
                reader_entry = select_name_entryid_by_writing_cmd.ExecuteReader();
                if (reader_entry.Read())
                    return true;

                reader_reading = select_name_entryid_by_reading_cmd.ExecuteReader();
                if (reader_reading.Read())
                {
                    return true;
                }

                return false;
            }
            finally
            {
                if (reader_entry != null)
                    reader_entry.Close();
                if (reader_reading != null)
                    reader_reading.Close();
                DateTime end = DateTime.Now;

                time_in_lookup_no_pos += end.Ticks - start.Ticks;

            }
        }

        /// <summary>
        /// Unrestricted existence check: a spelling match returns true before the reading query
        /// runs, and the finally block closes readers and records time in either case.
        /// </summary>
        public bool ExistsByKanjiOrReading(string s)
        {
            invocations_to_lookup_no_pos++;
            DateTime start = DateTime.Now;

            OleDbDataReader reader_entry = null, reader_reading = null;

            try
            {
                select_entryid_by_writing_cmd.Parameters.Clear();
                select_entryid_by_writing_cmd.Parameters.AddWithValue("@kanji", s);

                select_entryid_by_reading_cmd.Parameters.Clear();
                select_entryid_by_reading_cmd.Parameters.AddWithValue("@reading", s);

                reader_entry = select_entryid_by_writing_cmd.ExecuteReader();
                if (reader_entry.Read())
                    return true;

                reader_reading = select_entryid_by_reading_cmd.ExecuteReader();
                if (reader_reading.Read())
                {
                    return true;
                }

                return false;
            }
            finally
            {
                if (reader_entry != null)
                    reader_entry.Close();
                if (reader_reading != null)
                    reader_reading.Close();
                DateTime end = DateTime.Now;

                time_in_lookup_no_pos += end.Ticks - start.Ticks;

            }
        }

        /// <summary>
        /// Maps each conjugator class to the exact pos text stored in sense_partofspeech; the
        /// queries compare it with =, so any change in wording stops matches.
        /// </summary>
        private string PosMap(ReverseConjugator.POS pos)
        {
            switch (pos)
            {
                case ReverseConjugator.POS.NANOMINAL:
                    return "adjectival nouns or quasi-adjectives (keiyodoshi)";
                case ReverseConjugator.POS.IADJ:
                    return "adjective (keiyoushi)";
                case ReverseConjugator.POS.UVERB:
                    return "Godan verb with `u' ending";
                case ReverseConjugator.POS.UTVERB:
                    return "Godan verb with `tsu' ending";
                case ReverseConjugator.POS.URVERB:
                    return "Godan verb with `ru' ending";
                case ReverseConjugator.POS.USVERB:
                    return "Godan verb with `su' ending";
                case ReverseConjugator.POS.UNVERB:
                    return "Godan verb with `nu' ending";
                case ReverseConjugator.POS.UMVERB:
                    return "Godan verb with `mu' ending";
                case ReverseConjugator.POS.UBVERB:
                    return "Godan verb with `bu' ending";
                case ReverseConjugator.POS.UGVERB:
                    return "Godan verb with `gu' ending";
                case ReverseConjugator.POS.UKVERB:
                    return "Godan verb with `ku' ending";
                case ReverseConjugator.POS.RUVERB:
                    return "Ichidan verb";
                // Any value not listed, UNSPECIFIED among them, throws; every caller in this class
                // checks for UNSPECIFIED before calling.
                default:
                    throw new Exception("Unknown POS");
            }
        }

        /// <summary>
        /// Stores the text as a sense_info row keyed by sense_id; sync later reads the change log
        /// for this type and sends entries flagged with sync.
        /// </summary>
        internal void AddNote(int sense_id, string text, bool sync)
        {
            SenseInfo si = new SenseInfo();
            si.id = sense_id;
            si.info = text;

            insert(si, true, sync);
        }

        /// <summary>
        /// Same as AddNote but into sense_example, sent to the server with table name "example".
        /// </summary>
        internal void AddExample(int sense_id, string text, bool sync)
        {
            SenseExample se = new SenseExample();
            se.id = sense_id;
            se.ex = text;

            insert(se, true, sync);
        }

        /// <summary>
        /// Inserts both directions so that a lookup from either sense reaches the other. For
        /// example, AddCrossReference(10, 20, s) writes rows 10→20 and 20→10, which gives two
        /// change-log entries for sync to send.
        /// </summary>
        internal void AddCrossReference(int sense_id, int sense_id2, bool sync)
        {
            SenseCrossReference xref = new SenseCrossReference();
            xref.id = sense_id;
            xref.xref = sense_id2;

            insert(xref, true, sync);

            xref = new SenseCrossReference();
            xref.id = sense_id2;
            xref.xref = sense_id;

            insert(xref, true, sync);
        }

        /// <summary>
        /// Sends the pending change-log entries of three row types in turn: cross references, then
        /// notes, then examples. Only entries flagged sync and not yet synced are sent, and an
        /// entry is marked synced only when its request succeeds, so failed ones are retried on the
        /// next call.
        /// </summary>
        internal void sync()
        {
            // The delegates capture this helper variable, which is reassigned before each later
            // pass, so each pass depends on WithChangeLogEntry finishing its callbacks before it
            // returns.
            TypeHelper helper = GetHelperForType(typeof(SenseCrossReference));

            helper.WithChangeLogEntry<SenseCrossReference>(
                delegate(int id, DateTime time, bool insert, bool sync, bool synced, SenseCrossReference xref)
            {
                if (sync && !synced)
                {
                    // Each log entry makes its own HTTP request; a failure leaves the entry
                    // unsynced and does not stop the remaining entries.
                    if (syncCrossReference(time, insert, sync, synced, xref.id.Value, xref.xref))
                    {

                        helper.MarkChangeLogEntrySynced<SenseCrossReference>(id);
                    }
                }

            });

            helper = GetHelperForType(typeof(SenseInfo));

            helper.WithChangeLogEntry<SenseInfo>(
                delegate(int id, DateTime time, bool insert, bool sync, bool synced, SenseInfo info)
                {

                    if (sync && !synced)
                    {
                        if (syncSenseTextAddition(time, insert, sync, synced, info.id.Value, info.info, "info"))
                        {

                            helper.MarkChangeLogEntrySynced<SenseInfo>(id);
                        }
                    }

                });

            helper = GetHelperForType(typeof(SenseExample));

            helper.WithChangeLogEntry<SenseExample>(
                delegate(int id, DateTime time, bool insert, bool sync, bool synced, SenseExample ex)
                {

                    if (sync && !synced)
                    {
                        if (syncSenseTextAddition(time, insert, sync, synced, ex.id.Value, ex.ex, "example"))
                        {

                            helper.MarkChangeLogEntrySynced<SenseExample>(id);
                        }
                    }
                });
        }

        /// <summary>
        /// Sends one note or example addition as a GET request; success means the request got a
        /// response without a WebException, and the response body is not read.
        /// </summary>
        private bool syncSenseTextAddition(DateTime time, bool insert, bool sync, bool synced, int id, string addition, string table)
        {
            // time is sent as a Windows file time (100-nanosecond intervals since 1601, UTC),
            // insert as bool.ToString ("True" or "False"), and only the added text is URI-escaped.
            System.Net.WebRequest webRequest = System.Net.WebRequest.Create("http://www.sync-server.example/japanesetool/sync.php?userid=" + UserPreferences.GetUserID() +
                "&table=" + table +
                "&time=" + time.ToFileTimeUtc() +
                "&insert=" + insert +
                "&sense_id=" + id +
                "&add_text=" + System.Uri.EscapeDataString(addition));

            // Timeout is in milliseconds, so each request waits up to 10 seconds.
            webRequest.Timeout = 10000;

			try
			{
            	// For HTTP requests, GetResponse throws WebException on error status codes as well
            	// as network failures, so those also return false.
            	System.Net.WebResponse webResponse = webRequest.GetResponse();
            	webResponse.Close();
				return true;
			}
			catch(System.Net.WebException w)
			{
				// Writes a warning to the event log under the source "JapaneseTool" and reports
				// failure, so the entry stays unsynced. Exceptions other than WebException are not
				// caught here.
				System.Diagnostics.EventLog.WriteEntry("JapaneseTool", "Sync Text Failure: " + w.Message, System.Diagnostics.EventLogEntryType.Warning);
				return false;
			}
		}

        /// <summary>
        /// Same request pattern as syncSenseTextAddition with table fixed to xref and both sense
        /// ids in the query string.
        /// </summary>
        private bool syncCrossReference(DateTime time, bool insert, bool sync, bool synced, int sense_id_1, int sense_id_2)
        {
            System.Net.WebRequest webRequest = System.Net.WebRequest.Create("http://www.sync-server.example/japanesetool/sync.php?userid=" + UserPreferences.GetUserID() +
                "&table=xref" +
                "&time=" + time.ToFileTimeUtc() +
                "&insert=" + insert +
                "&sense_id_1=" + sense_id_1 +
                "&sense_id_2=" + sense_id_2);

            webRequest.Timeout = 10000;

			try
			{
            	System.Net.WebResponse webResponse = webRequest.GetResponse();
            	webResponse.Close();
				return true;
			}
			catch(System.Net.WebException w)
			{
				System.Diagnostics.EventLog.WriteEntry("JapaneseTool", "Sync Xref Failure: " + w.Message, System.Diagnostics.EventLogEntryType.Warning);
				return false;
			}

      	}

        /// <summary>
        /// MaybeCopyDatabaseToUserFolder receives the file name and a callback that gets two open
        /// connections with version numbers. The callback copies data from the database named
        /// original into the one named current, and afterwards a fresh instance is opened through
        /// the parameterless constructor.
        /// </summary>
        internal static JDictionary Load()
        {
            MaybeCopyDatabaseToUserFolder(dbname, 
            (OleDbConnection currentDB, int currentVersion, OleDbConnection originalDB, int originalVersion) =>
            {
                JDictionary current = new JDictionary(currentDB);
                JDictionary original = new JDictionary(originalDB);

                // Vocab list rows are copied with both flags false, unlike the logged rows below,
                // which pass true.
                original.with<VocabEntry>(
                delegate(VocabEntry entry)
                {
                    current.insert(entry, false, false);
                });

                TypeHelper originalHelper = original.GetHelperForType(typeof(SenseCrossReference));

                // Replays every logged cross reference, note and example into current, keeping
                // only each entry's sync flag; time, insert and synced are not passed on, and the
                // synced test used in sync is not applied here.
                originalHelper.WithChangeLogEntry<SenseCrossReference>(
                    delegate(int id, DateTime time, bool insert, bool sync, bool synced, SenseCrossReference xref)
                    {
                        current.insert(xref, true, sync);
                    });

                originalHelper = original.GetHelperForType(typeof(SenseInfo));

                originalHelper.WithChangeLogEntry<SenseInfo>(
                    delegate(int id, DateTime time, bool insert, bool sync, bool synced, SenseInfo info)
                    {
                        current.insert(info, true, sync);
                    });

                originalHelper = original.GetHelperForType(typeof(SenseExample));

                originalHelper.WithChangeLogEntry<SenseExample>(
                    delegate(int id, DateTime time, bool insert, bool sync, bool synced, SenseExample ex)
                    {
                        current.insert(ex, true, sync);
                    });
           });
            
            // Opens a separate instance by file name; the two instances inside the callback used
            // the connections passed to it.
            return new JDictionary();
        }
    }
}
