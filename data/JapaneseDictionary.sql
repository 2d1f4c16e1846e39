-- The Japanese dictionary, in the format of the Jet stand-in (stubs/Jet): SQLite.
-- `make` turns it into build/JapaneseDictionary.mdb. A small sample of entries, written for this
-- project. Text columns compare without regard to case, as Jet's do.
CREATE TABLE database_version (version INTEGER);
INSERT INTO database_version VALUES (1);

CREATE TABLE entry (entry_id INTEGER PRIMARY KEY);
CREATE TABLE entry_writing (entry_id INTEGER, writing_id INTEGER, keb TEXT COLLATE NOCASE);
CREATE TABLE entry_reading (entry_id INTEGER, reading_id INTEGER, reb TEXT COLLATE NOCASE);
CREATE TABLE entry_sense (entry_id INTEGER, sense_id INTEGER);
CREATE TABLE entry_language (entry_id INTEGER, lang TEXT);
CREATE TABLE entry_etymology (entry_id INTEGER, etymology TEXT);
CREATE TABLE entry_kanji (entry_id INTEGER, kanji_id INTEGER);
CREATE TABLE sense_partofspeech (sense_id INTEGER, pos TEXT);
CREATE TABLE sense_gloss (sense_id INTEGER, gloss_id INTEGER);
CREATE TABLE sense_misc (sense_id INTEGER, misc TEXT);
CREATE TABLE sense_info (sense_id INTEGER, info TEXT);
CREATE TABLE sense_example (sense_id INTEGER, example TEXT);
CREATE TABLE sense_crossreference (sense_id_1 INTEGER, sense_id_2 INTEGER);
CREATE TABLE gloss (gloss_id INTEGER PRIMARY KEY, gloss TEXT);
CREATE TABLE word (word_id INTEGER PRIMARY KEY, word TEXT COLLATE NOCASE);
CREATE TABLE gloss_word (gloss_id INTEGER, word_id INTEGER, is_one_word_gloss BOOLEAN);
CREATE TABLE kanji (kanji_id INTEGER PRIMARY KEY, kanji TEXT);
CREATE TABLE kanji_note (kanji_id INTEGER, notes TEXT);
CREATE TABLE kanji_pronunciation (kanji_id INTEGER, kanji_pronunciation TEXT);
CREATE TABLE kanji_composition (kanji_id_containing INTEGER, kanji_id_contained INTEGER);
CREATE TABLE name_entry_kanji (entry_id INTEGER, kanji_id INTEGER, keb TEXT);
CREATE TABLE name_entry_reading (entry_id INTEGER, reading_id INTEGER, reb TEXT);
CREATE TABLE name_entry_kanji_kanji (name_kanji_id INTEGER, kanji_id INTEGER);
CREATE TABLE name_entry_translation (entry_id INTEGER, translation_id INTEGER);
CREATE TABLE name_translation_type (translation_id INTEGER, nametype TEXT);
CREATE TABLE name_translation_value (translation_id INTEGER, name_value TEXT);
CREATE TABLE vocab_entry (entry_id INTEGER);

-- One change-log table for each table that the program writes with a change-log record.
CREATE TABLE changelog_sense_info (id INTEGER PRIMARY KEY AUTOINCREMENT, time DATETIME DEFAULT CURRENT_TIMESTAMP,
  insertOrRemove BOOLEAN, sync BOOLEAN, synced BOOLEAN, sense_id INTEGER, info TEXT);
CREATE TABLE changelog_sense_example (id INTEGER PRIMARY KEY AUTOINCREMENT, time DATETIME DEFAULT CURRENT_TIMESTAMP,
  insertOrRemove BOOLEAN, sync BOOLEAN, synced BOOLEAN, sense_id INTEGER, example TEXT);
CREATE TABLE changelog_sense_crossreference (id INTEGER PRIMARY KEY AUTOINCREMENT, time DATETIME DEFAULT CURRENT_TIMESTAMP,
  insertOrRemove BOOLEAN, sync BOOLEAN, synced BOOLEAN, sense_id_1 INTEGER, sense_id_2 INTEGER);
CREATE TABLE changelog_sense_partofspeech (id INTEGER PRIMARY KEY AUTOINCREMENT, time DATETIME DEFAULT CURRENT_TIMESTAMP,
  insertOrRemove BOOLEAN, sync BOOLEAN, synced BOOLEAN, sense_id INTEGER, pos TEXT);

INSERT INTO entry VALUES (1), (2), (3), (4), (5), (6), (7), (8);
INSERT INTO entry_writing VALUES (1, 1, '食べる'), (2, 2, '飲む'), (3, 3, '冷たい'), (4, 4, '水'),
  (5, 5, '日本'), (6, 6, 'お茶'), (7, 7, '帰る'), (8, 8, '変える');
INSERT INTO entry_reading VALUES (1, 1, 'たべる'), (2, 2, 'のむ'), (3, 3, 'つめたい'), (4, 4, 'みず'),
  (5, 5, 'にほん'), (6, 6, 'おちゃ'), (7, 7, 'かえる'), (8, 8, 'かえる');
INSERT INTO entry_sense VALUES (1, 1), (2, 2), (3, 3), (4, 4), (5, 5), (6, 6), (6, 7), (7, 8), (8, 9);
INSERT INTO sense_partofspeech VALUES (1, 'Ichidan verb'), (1, 'transitive verb'),
  (2, 'Godan verb with `mu'' ending'), (2, 'transitive verb'), (3, 'adjective (keiyoushi)'),
  (4, 'noun (common) (futsuumeishi)'), (5, 'noun (common) (futsuumeishi)'), (6, 'noun (common) (futsuumeishi)'),
  (7, 'noun (common) (futsuumeishi)'), (8, 'Godan verb with `ru'' ending'), (8, 'intransitive verb'),
  (9, 'Ichidan verb'), (9, 'transitive verb');
INSERT INTO gloss VALUES (1, 'to eat'), (2, 'to drink'), (3, 'cold (to the touch)'), (4, 'water'), (5, 'Japan'),
  (6, 'tea'), (7, 'tea ceremony'), (8, 'to return'), (9, 'to change');
INSERT INTO sense_gloss VALUES (1, 1), (2, 2), (3, 3), (4, 4), (5, 5), (6, 6), (7, 7), (8, 8), (9, 9);
INSERT INTO word VALUES (1, 'to'), (2, 'eat'), (3, 'drink'), (4, 'cold'), (5, 'the'), (6, 'touch'), (7, 'water'),
  (8, 'japan'), (9, 'tea'), (10, 'ceremony'), (11, 'return'), (12, 'change');
INSERT INTO gloss_word VALUES (1, 1, 0), (1, 2, 0), (2, 1, 0), (2, 3, 0), (3, 4, 0), (3, 1, 0), (3, 5, 0), (3, 6, 0),
  (4, 7, 1), (5, 8, 1), (6, 9, 1), (7, 9, 0), (7, 10, 0), (8, 1, 0), (8, 11, 0), (9, 1, 0), (9, 12, 0);

INSERT INTO kanji VALUES (1, '食'), (2, '飲'), (3, '冷'), (4, '水'), (5, '日'), (6, '本'), (7, '茶'), (8, '帰'),
  (9, '変'), (10, '田'), (11, '中');
INSERT INTO entry_kanji VALUES (1, 1), (2, 2), (3, 3), (4, 4), (5, 5), (5, 6), (6, 7), (7, 8), (8, 9);
INSERT INTO kanji_pronunciation VALUES (1, 'ショク'), (1, 'た.べる'), (2, 'イン'), (2, 'の.む'), (3, 'レイ'), (3, 'つめ.たい'),
  (4, 'スイ'), (4, 'みず'), (5, 'ニチ'), (5, 'ひ'), (6, 'ホン'), (6, 'もと'), (7, 'チャ'), (8, 'キ'), (8, 'かえ.る'),
  (9, 'ヘン'), (9, 'か.える'), (10, 'デン'), (10, 'た'), (11, 'チュウ'), (11, 'なか');

INSERT INTO name_entry_kanji VALUES (1, 1, '田中');
INSERT INTO name_entry_reading VALUES (1, 1, 'たなか');
INSERT INTO name_entry_kanji_kanji VALUES (1, 10), (1, 11);
INSERT INTO name_entry_translation VALUES (1, 1);
INSERT INTO name_translation_value VALUES (1, 'Tanaka');
INSERT INTO name_translation_type VALUES (1, 'surname');

INSERT INTO sense_info VALUES (4, 'Cold water; hot water is お湯.');
INSERT INTO sense_example VALUES (4, '水を飲む。 To drink water.');
INSERT INTO sense_crossreference VALUES (4, 3), (3, 4);
