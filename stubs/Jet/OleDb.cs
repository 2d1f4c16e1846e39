// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0, System.Data.OleDb), which is
// not to be had here. It is no Jet engine: it hands each call on to SQLite through
// Mono.Data.Sqlite, and holds only the members that the Japanese Tool calls. The database files
// it opens are SQLite files (built from data/*.sql). What it does as Jet does for these callers:
// the Data Source names the file, as a Windows path; parameters are bound by position whatever
// their names; SELECT TOP n is understood; integers come back as Int32 (Jet's Long Integer).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        private string path;
        internal SqliteConnection sqlite;

        public OleDbConnection(string connectionString)
        {
            Match m = Regex.Match(connectionString, "Data Source=\"?([^\";]*)\"?", RegexOptions.IgnoreCase);
            path = m.Groups[1].Value.Replace('\\', '/');
        }

        public void Open()
        {
            SqliteConnectionStringBuilder b = new SqliteConnectionStringBuilder();
            b.DataSource = path;
            b.FailIfMissing = true;
            sqlite = new SqliteConnection(b.ConnectionString);
            sqlite.Open();
        }

        public void Close()
        {
            if (sqlite != null)
                sqlite.Close();
            sqlite = null;
        }

        public void Dispose()
        {
            Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(this);
        }
    }

    public class OleDbParameterCollection
    {
        internal List<object> values = new List<object>();

        public void Clear()
        {
            values.Clear();
        }

        /// <summary>
        /// The name is not used: Jet binds by position.
        /// </summary>
        public object AddWithValue(string parameterName, object value)
        {
            if (value is char)
                value = value.ToString();
            values.Add(value ?? DBNull.Value);
            return value;
        }
    }

    public class OleDbCommand : IDisposable
    {
        private OleDbConnection connection;
        private OleDbParameterCollection parameters = new OleDbParameterCollection();

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        internal OleDbCommand(OleDbConnection connection)
        {
            this.connection = connection;
        }

        public void Prepare()
        {
        }

        /// <summary>
        /// Turns the Jet text into SQLite's: each @name becomes the next positional parameter,
        /// and SELECT TOP n becomes a LIMIT.
        /// </summary>
        private SqliteCommand Create()
        {
            string text = CommandText;
            Match top = Regex.Match(text, @"^\s*SELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success)
                text = "SELECT " + text.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            int n = 0;
            text = Regex.Replace(text, @"@\w+", delegate(Match m) { return "@p" + (n++); });
            SqliteCommand cmd = connection.sqlite.CreateCommand();
            cmd.CommandText = text;
            for (int i = 0; i < n; i++)
                cmd.Parameters.AddWithValue("@p" + i, i < parameters.values.Count ? parameters.values[i] : DBNull.Value);
            return cmd;
        }

        public OleDbDataReader ExecuteReader()
        {
            SqliteCommand cmd = Create();
            return new OleDbDataReader(cmd, cmd.ExecuteReader());
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand cmd = Create())
                return OleDbDataReader.FromSqlite(cmd.ExecuteScalar());
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Create())
                return cmd.ExecuteNonQuery();
        }

        public void Dispose()
        {
        }
    }

    public class OleDbDataReader
    {
        private SqliteCommand cmd;
        private SqliteDataReader reader;

        internal OleDbDataReader(SqliteCommand cmd, SqliteDataReader reader)
        {
            this.cmd = cmd;
            this.reader = reader;
        }

        internal static object FromSqlite(object value)
        {
            if (value is long)
                return (int)(long)value;
            return value;
        }

        public bool HasRows
        {
            get { return reader.HasRows; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public void Close()
        {
            reader.Close();
            cmd.Dispose();
        }

        public object GetValue(int i)
        {
            return FromSqlite(reader.GetValue(i));
        }

        public int GetInt32(int i)
        {
            return Convert.ToInt32(reader.GetValue(i));
        }

        public string GetString(int i)
        {
            return (string)reader.GetValue(i);
        }

        public bool GetBoolean(int i)
        {
            return Convert.ToBoolean(reader.GetValue(i));
        }

        public DateTime GetDateTime(int i)
        {
            return reader.GetDateTime(i);
        }
    }
}
