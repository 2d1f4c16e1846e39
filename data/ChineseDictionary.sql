-- The Chinese dictionary, in the format of the Jet stand-in (stubs/Jet): SQLite.
-- `make` turns it into build/ChineseDictionary.mdb. A small sample of words, written for this
-- project.
CREATE TABLE database_version (version INTEGER);
INSERT INTO database_version VALUES (1);

CREATE TABLE characters (char_id INTEGER PRIMARY KEY, c TEXT);
CREATE TABLE character_pronunciation (char_id INTEGER, pronunciation TEXT);
CREATE TABLE words (word_id INTEGER, writing TEXT, pronunciation TEXT);
CREATE TABLE word_meanings (word_id INTEGER, meaning TEXT);
CREATE TABLE vocab_word (word_id INTEGER);

CREATE TABLE changelog_words (id INTEGER PRIMARY KEY AUTOINCREMENT, time DATETIME DEFAULT CURRENT_TIMESTAMP,
  insertOrRemove BOOLEAN, sync BOOLEAN, synced BOOLEAN, word_id INTEGER, writing TEXT, pronunciation TEXT);
CREATE TABLE changelog_word_meanings (id INTEGER PRIMARY KEY AUTOINCREMENT, time DATETIME DEFAULT CURRENT_TIMESTAMP,
  insertOrRemove BOOLEAN, sync BOOLEAN, synced BOOLEAN, word_id INTEGER, meaning TEXT);

INSERT INTO words VALUES (1, '水', 'shui3'), (2, '日本', 'ri4 ben3'), (3, '茶', 'cha2'), (4, '喝', 'he1');
INSERT INTO word_meanings VALUES (1, 'water'), (2, 'Japan'), (3, 'tea'), (4, 'to drink');
INSERT INTO characters VALUES (1, '水'), (2, '日'), (3, '本'), (4, '茶'), (5, '喝');
INSERT INTO character_pronunciation VALUES (1, 'shui3'), (2, 'ri4'), (3, 'ben3'), (4, 'cha2'), (5, 'he1');
