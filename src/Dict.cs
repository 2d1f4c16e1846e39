/*
 * Maps attributed row classes onto tables of an OLE DB database. One TypeHelper per row type is
 * cached; it builds and prepares SELECT, INSERT, DELETE and change-log statements from the class's
 * column attributes. Dict's read methods go through GetHelperForType and hand each filled row to a
 * delegate, while insert and remove can write a changelog_ entry before the data statement.
 * DBCollection groups a root row with lists of dependent rows; reconcile compares in-memory lists
 * with stored rows to get addition and removal sets, which Commit then applies. Static helpers
 * copy a shipped database file into the user's application-data folder and pass the old and new
 * copies to an upgrade callback when the shipped version is higher.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Reflection;
using System.IO;

namespace JapaneseTool
{
	public class Dict
	{
		// This class makes a database easier to use.
		//
		// Purpose:
		//
		// Each row class is bound to a database table, and one prepared
		// command is created per operation and row type. Reading, writing
		// and removing rows of any single Dict row type is then simple:
		//
		//      dict.withByID<KeyWordCharacter>(id, delegate(KeyWordCharacter character) {...});
		//      dict.@with<KeyWordCharacter>(delegate(KeyWordCharacter character) {...});
		//      dict.insert(rowObj, writeLogEntry, sync);
		//      dict.remove(rowObj, writeLogEntry, sync);
		//
		// Inside the delegate (which is like an "anonymous function"), the
		// row has already been read from the reader and its fields set.
		//
		// Nomenclature:
		//
		// A row is a .NET object derived from DBRow and made up of data
		// members; each data member corresponds to a column of the database
		// table, and the row class itself corresponds to a database table.
		// The id member holds the value of the table's key column.
		//
		// The table and column names are given by data attributes like
		// Dict.AttributeTable and Dict.AttributeColumn.

		public class DBRow {
			public int? id = null;
		};

		public class DBCollection {
			/// <summary>
			/// Backing value for ID. It stays null until assigned, and reconcile(DBCollection)
			/// treats null as a collection not yet stored.
			/// </summary>
			private int? id = null;
			public int? ID {
				get { return id; }
				// Assigning writes the value into the root row's key-column field and into the
				// inherited id of every row in each dependent list, so a later insert of those
				// rows carries the new key. It needs a non-null value because of id.Value.
				set {
					id = value;
					DBRow rootRow = root;
					rootRowKeyColumn.SetValue(rootRow, id.Value);
					updateIDsOfDependents();
				}
			}
			/// <summary>
			/// Set once init has filled the cached reflection data below; every member that reads
			/// that data calls init first.
			/// </summary>
			private bool inited = false;
			private List<FieldInfo> dependentsListFields;
			private List<Type> dependentsListTypes;
			private FieldInfo rootRowField;
			private FieldInfo rootRowKeyColumn;
			private string tableName;
			private string keyColumnName;
			private string parentColumnName;
			private Dict parent;

			protected DBCollection(Dict parent)
			{
				this.parent = parent;
			}

			/// <summary>
			/// Reads and writes the subclass's public field named rootRow by reflection. Every
			/// subclass must declare one, or rootRowField stays null and access throws.
			/// </summary>
			public DBRow root
			{
				get {
					init();
					return (DBRow)rootRowField.GetValue(this);
				}
				set {
					init();
					rootRowField.SetValue(this, value);
				}
			}

			public Type rootRowType
			{
				get {
					init();
					return rootRowField.FieldType;
				}
			}

			private void init()
			{
				if (inited) return;

				// attrs[0] requires the subclass to carry an AttributeCollection. Only public
				// fields declared on the subclass itself are sorted: the field named rootRow
				// becomes the root, and each field whose type name starts with the generic List
				// name becomes a dependent list typed by its AttributeSubTable.
				object[] attrs = this.GetType().GetCustomAttributes(typeof(AttributeCollection), true);
				tableName = ((AttributeCollection)attrs[0]).tableName;
				keyColumnName = ((AttributeCollection)attrs[0]).keyColumnName;
				FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				dependentsListFields = new List<FieldInfo>();
				dependentsListTypes = new List<Type>();
				foreach (FieldInfo fieldInfo in fields)
				{
					if (fieldInfo.Name == "rootRow")
					{
						rootRowField = fieldInfo;

						// The collection's key column must also be a column attribute on the root
						// row type. Constructing this TypeHelper prepares its commands, so the
						// parent connection must already be open; this helper is separate from
						// Dict's cache.
						TypeHelper rootRowHelper = new TypeHelper(rootRowField.FieldType, parent);
						rootRowKeyColumn = rootRowHelper.getFieldForColumnName(keyColumnName);
					}
					else if (fieldInfo.FieldType.FullName.StartsWith("System.Collections.Generic.List"))
					{
						object[] subTableAttrs = fieldInfo.GetCustomAttributes(typeof(AttributeSubTable), true);
						string subTableClassName = ((AttributeSubTable)subTableAttrs[0]).subTableClassName;
						// Unless the name is assembly-qualified, Type.GetType resolves it against
						// the calling assembly and mscorlib only, and it yields null when nothing
						// matches.
						dependentsListTypes.Add(Type.GetType(subTableClassName));
						dependentsListFields.Add(fieldInfo);
					}
				}
				inited = true;
			}

			private void updateIDsOfDependents()
			{
				init();
				WithTables(delegate(Type rowType, List<DBRow> table)
				{
					foreach (DBRow row in table)
					{
						row.id = id;
					}
				});
			}

			/// <summary>
			/// Calls r once per dependent list, in field order, with the row type from that list's
			/// AttributeSubTable. The two lists were filled together, so index i pairs a field with
			/// its type. The cast requires each field to hold a List&lt;DBRow&gt;.
			/// </summary>
			public void WithTables(TableReader r)
			{
				init();
				int i = 0;
				foreach (FieldInfo field in dependentsListFields)
				{
					Type type = dependentsListTypes[i++];
					List<DBRow> table = (List<DBRow>)field.GetValue(this);
					r(type, table);
				}
			}
		};

		/// <summary>
		/// A row whose value is the first field declared on the subclass that carries
		/// AttributeColumn. Equality, hashing and text all come from that one value and ignore id,
		/// which lets reconcile match stored and in-memory rows by content.
		/// </summary>
		public class SingleColumnDBRow : DBRow {
			/// <summary>
			/// Returns null when no such field exists, and then every member below throws.
			/// </summary>
			private FieldInfo findField()
			{
				FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				foreach (FieldInfo field in fields)
				{
					if (field.GetCustomAttributes(typeof(AttributeColumn), false).Length > 0)
					{
						return field;
					}
				}
				return null;
			}
			public void Set(object value)
			{
				findField().SetValue(this, value);
			}
			/// <summary>
			/// Objects of a different runtime type are never equal. Two rows of the same class
			/// holding the same value compare equal even when their ids differ.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj.GetType() != GetType()) return false;
				FieldInfo field = findField();
				return field.GetValue(this).Equals(field.GetValue(obj));
			}
			public override int GetHashCode()
			{
				return findField().GetValue(this).GetHashCode();
			}
			public override string ToString()
			{
				return findField().GetValue(this).ToString();
			}
		};

		/// <summary>
		/// Connection shared by every TypeHelper and by CreateCmd. Both constructors open it, and
		/// each helper prepares its commands on it when first built.
		/// </summary>
		protected OleDbConnection conn;
			
		// One instance of the TypeHelper class is held for every type of row class.
		protected class TypeHelper {
			private string tableName;
			private string keyColumnName;
			/// <summary>
			/// Parallel lists: columnNames[i] is the AttributeColumn name of columnFields[i]. That
			/// index fixes the column order of every generated statement and the reader offsets
			/// used when filling rows.
			/// </summary>
			private List<string> columnNames;
			private List<FieldInfo> columnFields;
			private Type rowType;
			/// <summary>
			/// One prepared command per operation, built in the constructor and reused; each call
			/// clears and rebinds its parameters.
			/// </summary>
			private OleDbCommand readByIDCmd;
			private OleDbCommand readCmd;
			private OleDbCommand removeCmd;
			private OleDbCommand insertCmd;
			private OleDbCommand insertChangeLogEntryCmd;
			private OleDbCommand readChangeLogHistoryCmd;
			private OleDbCommand markChangeLogHistorySyncedCmd;

			/// <summary>
			/// A name that is not listed makes IndexOf return -1, and the indexer then throws.
			/// </summary>
			public FieldInfo getFieldForColumnName(string s)
			{
				return columnFields[columnNames.IndexOf(s)];
			}


			public TypeHelper(Type rowType, Dict parent)
			{
				this.rowType = rowType;
				object[] attrs = rowType.GetCustomAttributes(typeof(AttributeTable), true);
				tableName = ((AttributeTable)attrs[0]).tableName;
				keyColumnName = ((AttributeTable)attrs[0]).keyColumnName;
				// Only fields declared directly on rowType become columns, so the inherited id
				// stays out of columnNames and is handled as the key column. Each such field must
				// carry AttributeColumn, since columnAttrs[0] is read unconditionally.
				FieldInfo[] fields = rowType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				columnNames = new List<string>();
				columnFields = new List<FieldInfo>();
				foreach (FieldInfo fieldInfo in fields)
				{
					object[] columnAttrs = fieldInfo.GetCustomAttributes(typeof(AttributeColumn), true);
					string columnName = ((AttributeColumn)columnAttrs[0]).columnName;
					columnNames.Add(columnName);
					columnFields.Add(fieldInfo);
				}

				// Prepare needs an open connection, which is why helpers are built only after
				// Dict's constructors open conn.
				readByIDCmd = parent.conn.CreateCommand();
				readByIDCmd.CommandText = createReadByIDCmd();
				readByIDCmd.Prepare();

				readCmd = parent.conn.CreateCommand();
				readCmd.CommandText = createReadCmd();
				readCmd.Prepare();

				removeCmd = parent.conn.CreateCommand();
				removeCmd.CommandText = createRemoveCmd();
				removeCmd.Prepare();

				insertCmd = parent.conn.CreateCommand();
				insertCmd.CommandText = createInsertCmd();
				insertCmd.Prepare();

				insertChangeLogEntryCmd = parent.conn.CreateCommand();
				insertChangeLogEntryCmd.CommandText = createInsertChangeLogHistoryCmd();
				insertChangeLogEntryCmd.Prepare();

				readChangeLogHistoryCmd = parent.conn.CreateCommand();
				readChangeLogHistoryCmd.CommandText = createReadChangeLogHistoryCmd();
				readChangeLogHistoryCmd.Prepare();

				markChangeLogHistorySyncedCmd = parent.conn.CreateCommand();
				markChangeLogHistorySyncedCmd.CommandText = createMarkChangeLogHistorySyncedCmd();
				markChangeLogHistorySyncedCmd.Prepare();
			}

			private string createReadByIDCmd()
			{
				StringBuilder b = new StringBuilder();
				b.Append("SELECT ");
				b.Append(keyColumnName);
				foreach (string columnName in columnNames)
				{
					b.Append(", " + columnName);
				}
				b.Append(" FROM ");
				b.Append(tableName);
				b.Append(" WHERE ");
				b.Append(keyColumnName);
				b.Append("=@key");
				return b.ToString();
			}

			private string createReadCmd()
			{
				StringBuilder b = new StringBuilder();
				b.Append("SELECT ");
				b.Append(keyColumnName);
				foreach (string columnName in columnNames)
				{
					b.Append(", " + columnName);
				}
				b.Append(" FROM ");
				b.Append(tableName);
				return b.ToString();
			}

			private string createRemoveCmd()
			{
				StringBuilder b = new StringBuilder();
				b.Append("DELETE FROM ");
				b.Append(tableName);
				b.Append(" WHERE ");
				b.Append(keyColumnName);
				b.Append("=@key");
				for (int i = 0; i < columnNames.Count; i++) {
					b.Append(" AND ");
					b.Append(columnNames[i]);
					b.Append("=@" + columnNames[i]);
				}
				return b.ToString();
			}

			private string createInsertCmd()
			{
				StringBuilder b = new StringBuilder();
				b.Append("INSERT INTO ");
				b.Append(tableName);
				b.Append(" (");
				b.Append(keyColumnName);
				foreach (string columnName in columnNames)
				{
					b.Append(", " + columnName);
				}
				b.Append(") VALUES (@key");
				foreach (string columnName in columnNames)
				{
					b.Append(", @" + columnName);
				}
				b.Append(")");
				return b.ToString();
			}

			/// <summary>
			/// Targets the table named changelog_ plus the data table name. It needs
			/// insertOrRemove, sync and synced columns plus the same key and data columns, and
			/// synced always starts FALSE.
			/// </summary>
			private string createInsertChangeLogHistoryCmd()
			{
				StringBuilder b = new StringBuilder();
				b.Append("INSERT INTO ");
				b.Append("changelog_");
				b.Append(tableName);
				b.Append(" (insertOrRemove, sync, synced, ");
				b.Append(keyColumnName);
				foreach (string columnName in columnNames)
				{
					b.Append(", " + columnName);
				}
				b.Append(") VALUES (@insertOrRemove, @sync, FALSE, @key");
				foreach (string columnName in columnNames)
				{
					b.Append(", @" + columnName);
				}
				b.Append(")");
				return b.ToString();
			}

			/// <summary>
			/// Layout read back by WithChangeLogEntry: the log's own id, time, insertOrRemove, sync
			/// and synced are at positions 0 to 4, the data key is at 5, and field i is at i + 6.
			/// </summary>
			private string createReadChangeLogHistoryCmd()
			{
				StringBuilder b = new StringBuilder();
				b.Append("SELECT ");
				// Col 0
				b.Append("id, time, insertOrRemove, sync, synced, " );
				// Col 5
				b.Append(keyColumnName);
				foreach (string columnName in columnNames)
				{
					b.Append(", " + columnName);
				}
				b.Append(" FROM ");
				b.Append("changelog_");
				b.Append(tableName);

				return b.ToString();
			}

			/// <summary>
			/// The id here is the change log's own id column from position 0, not the data table's
			/// key.
			/// </summary>
			private string createMarkChangeLogHistorySyncedCmd()
			{
				StringBuilder b = new StringBuilder();
				b.Append("UPDATE ");
				b.Append("changelog_");
				b.Append(tableName);
				b.Append(" SET synced=true WHERE id=@id");

				return b.ToString();
			}

			/// <summary>
			/// Each row is built through rowType's parameterless constructor rather than new T(),
			/// so rowType decides the concrete class and must be castable to T. The bool returned
			/// by read is not consulted, so every row is delivered. The result is reader.HasRows,
			/// which is true when the query returned anything.
			/// </summary>
			public bool With<T>(ReadMethod<T> read) where T : DBRow, new ()
			{
				OleDbDataReader reader = readCmd.ExecuteReader();
				try
				{
					while (reader.Read())
					{
						ConstructorInfo infoConstructor = rowType.GetConstructor(new Type[0]);
						T result = (T)infoConstructor.Invoke(null);
						result.id = reader.GetInt32(0);
						for (int i = 0; i < columnFields.Count; i++)
						{
							object obj = reader.GetValue(i + 1);
							columnFields[i].SetValue(result, obj);
						}
						read(result);
					}
					return reader.HasRows;
				}
				finally
				{
					reader.Close();
				}
			}

			public bool With<T>(int id, ReadMethod<T> read) where T : DBRow, new ()
			{
				readByIDCmd.Parameters.Clear();
				// OLE DB binds parameters by position, so this single parameter fills @key even
				// though it is added under the key column's name.
				readByIDCmd.Parameters.AddWithValue(keyColumnName, id);
				OleDbDataReader reader = readByIDCmd.ExecuteReader();
				try
				{
					while (reader.Read())
					{
						ConstructorInfo infoConstructor = rowType.GetConstructor(new Type[0]);
						T result = (T)infoConstructor.Invoke(null);
						result.id = reader.GetInt32(0);
						for (int i = 0; i < columnFields.Count; i++)
						{
							object obj = reader.GetValue(i + 1);
							columnFields[i].SetValue(result, obj);
						}
						read(result);
					}
					return reader.HasRows;
				}
				finally
				{
					reader.Close();
				}
			}

			/// <summary>
			/// row.id must be set, since .Value throws on null. Parameters are added in the same
			/// order as the placeholders in removeCmd, key first and then each field, as positional
			/// binding requires.
			/// </summary>
			public void Remove(DBRow row)
			{
					removeCmd.Parameters.Clear();
					removeCmd.Parameters.AddWithValue("@key", row.id.Value);
					for (int i = 0; i < columnFields.Count; i++)
					{
						string columnName = columnNames[i];
						object obj = columnFields[i].GetValue(row);
						removeCmd.Parameters.AddWithValue("@" + columnName, obj);
					}
					removeCmd.ExecuteNonQuery();
			}

			public void Insert(DBRow row)
			{
					insertCmd.Parameters.Clear();
					insertCmd.Parameters.AddWithValue("@key", row.id.Value);
					for (int i = 0; i < columnFields.Count; i++)
					{
						string columnName = columnNames[i];
						object obj = columnFields[i].GetValue(row);
						insertCmd.Parameters.AddWithValue("@" + columnName, obj);
					}
					insertCmd.ExecuteNonQuery();
			}

			/// <summary>
			/// insert is stored in insertOrRemove: insert passes true and remove passes false. sync
			/// is stored as given.
			/// </summary>
			public void WriteLogEntry(DBRow row, bool insert, bool sync)
			{
				insertChangeLogEntryCmd.Parameters.Clear();
				insertChangeLogEntryCmd.Parameters.AddWithValue("@insertOrRemove", insert);
				insertChangeLogEntryCmd.Parameters.AddWithValue("@sync", sync);
				insertChangeLogEntryCmd.Parameters.AddWithValue("@key", row.id.Value);
				for (int i = 0; i < columnFields.Count; i++)
				{
					string columnName = columnNames[i];
					object obj = columnFields[i].GetValue(row);
					insertChangeLogEntryCmd.Parameters.AddWithValue("@" + columnName, obj);
				}
				insertChangeLogEntryCmd.ExecuteNonQuery();
			}

			/// <summary>
			/// Delivers every changelog row of this table with its log metadata, plus a row object
			/// rebuilt from column 5 onward.
			/// </summary>
			public bool WithChangeLogEntry<T>(ReadChangeLogEntryMethod<T> read) where T : DBRow, new()
			{
				OleDbDataReader reader = readChangeLogHistoryCmd.ExecuteReader();
				try
				{
					while (reader.Read())
					{
						ConstructorInfo infoConstructor = rowType.GetConstructor(new Type[0]);
						T result = (T)infoConstructor.Invoke(null);

						int id = reader.GetInt32(0);
						DateTime time = reader.GetDateTime(1);
						bool insertOrRemove = reader.GetBoolean(2);
						bool sync = reader.GetBoolean(3);
						bool synced = reader.GetBoolean(4);

						result.id = reader.GetInt32(5);
						for (int i = 0; i < columnFields.Count; i++)
						{
							object obj = reader.GetValue(i + 6);
							columnFields[i].SetValue(result, obj);
						}
						read(id, time, insertOrRemove, sync, synced, result);
					}
					return reader.HasRows;
				}
				finally
				{
					reader.Close();
				}
			}

			/// <summary>
			/// Flags one change log entry as synced, selected by the log id that WithChangeLogEntry
			/// passed to its callback.
			/// </summary>
			public void MarkChangeLogEntrySynced<T>(int id) where T : DBRow
			{
				markChangeLogHistorySyncedCmd.Parameters.Clear();
				markChangeLogHistorySyncedCmd.Parameters.AddWithValue("@id", id);
				markChangeLogHistorySyncedCmd.ExecuteNonQuery();
			}
		};

		public class AttributeColumn : Attribute {
			public string columnName;
			public AttributeColumn(string columnName)
			{
				this.columnName = columnName;
			}
		};

		public class AttributeTable : Attribute {
			public string tableName;
			public string keyColumnName;
			public AttributeTable(string tableName, string keyColumnName)
			{
				this.tableName = tableName;
				this.keyColumnName = keyColumnName;
			}
		};

		/// <summary>
		/// Names the row class of a DBCollection list field; DBCollection.init resolves the string
		/// with Type.GetType.
		/// </summary>
		public class AttributeSubTable : Attribute {
			public string subTableClassName;
			public AttributeSubTable(string subTableClassName)
			{
				this.subTableClassName = subTableClassName;
			}
		};

		public class AttributeCollection : Attribute {
			public string tableName;
			public string keyColumnName;
			public string parentColumnName;
			public AttributeCollection(string tableName, string keyColumnName, string parentColumnName)
			{
				this.tableName = tableName;
				this.keyColumnName = keyColumnName;
				this.parentColumnName = parentColumnName;
			}
		};

	/// <summary>
	/// Result of reconcile(DBCollection). isAddition marks a collection without an ID, and
	/// subReconciliations holds one Reconciliation per dependent list, in WithTables order.
	/// </summary>
	public class CollectionReconciliation
		{
			public DBCollection root;
			public bool isAddition = false;
			public bool isRemoval = false;
			public List<Reconciliation> subReconciliations = new List<Reconciliation>();
		};

		/// <summary>
		/// Rows to insert and rows to delete for one table. ToString prints each non-empty group as
		/// "Additions: " or "Removals: " followed by the rows' ToString, one per line.
		/// </summary>
		public class Reconciliation {
			public List<DBRow> additions = new List<DBRow>();
			public List<DBRow> removals = new List<DBRow>();
			public override string ToString()
			{
				return 
					(additions.Count == 0 ? "" : "Additions: " + ListItemsString(additions) + "\n")
					+
					(removals.Count == 0 ? "" : "Removals: " + ListItemsString(removals) + "\n");
			}
			private string ListItemsString(List<DBRow> list)
			{
				StringBuilder s = new StringBuilder();
				foreach (DBRow row in list)
				{
					if (s.Length > 0) s.AppendLine();
					s.Append(row);
				}
				return s.ToString();
			}
		}

		/// <summary>
		/// TypeHelper's readers ignore ReadMethod's bool, and ReadAllMethod callbacks are adapted
		/// to ReadMethod by wrapping.
		/// </summary>
		public delegate bool ReadMethod<T>(T obj);
		public delegate void ReadAllMethod<T>(T obj);
		public delegate void ReadChangeLogEntryMethod<T>(int id, DateTime time, bool insert, bool sync, bool synced, T obj);
		public delegate void ElementReader(OleDbDataReader reader);
		public delegate void HasElements();
		public delegate void StringReader(string s);
		public delegate void TableReader(Type tableType, List<DBRow> table);

		/// <summary>
		/// Cache of helpers keyed by exact runtime row type, filled lazily by GetHelperForType.
		/// </summary>
		private Dictionary<Type, TypeHelper> typeHelpers = new Dictionary<Type, TypeHelper>();

		private const string GarviLioDirectoryName = @"GarviLio\";
		private const string ProductDirectoryName = @"Japanese Tool\";

		private static OleDbConnection connect(string dbname)
		{
			return new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + dbname + "\"");
		}

		/// <summary>
		/// Builds the per-user path: ApplicationData, then the two directory constants, then
		/// dbname. This is the location MaybeCopyDatabaseToUserFolder fills.
		/// </summary>
		private static string UserDirectoryDB(string dbname)
		{
			string s1 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\";
			s1 += GarviLioDirectoryName;
			s1 += ProductDirectoryName;
			return s1 + dbname;
		}

		public delegate void UpgradeFunc(OleDbConnection currentDB, int currentVersion, OleDbConnection originalDB, int originalVersion);

		/// <summary>
		/// Ensures a writable copy of the shipped database exists in the per-user folder, creating
		/// both directory levels as needed. On a first run it only copies the file and resets its
		/// attributes to Normal, dropping flags such as read-only carried over from the shipped
		/// file.
		/// </summary>
		public static void MaybeCopyDatabaseToUserFolder(string dbname, UpgradeFunc upgrade)
		{
			string s1 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\";
			if (!Directory.Exists(s1 + GarviLioDirectoryName))
			{
				Directory.CreateDirectory(s1 + GarviLioDirectoryName);
			}
			s1 += GarviLioDirectoryName;
			if (!Directory.Exists(s1 + ProductDirectoryName))
			{
				Directory.CreateDirectory(s1 + ProductDirectoryName);
			}
			s1 += ProductDirectoryName;
			if (!File.Exists(s1 + dbname))
			{
				File.Copy(dbname, s1 + dbname);
				File.SetAttributes(s1 + dbname, FileAttributes.Normal);
			}
			else
			{
				OleDbConnection shippedConn = null;
				OleDbConnection userConn = null;
				OleDbCommand shippedCmd;
				OleDbCommand userCmd;
				int userVersion;
				int shippedVersion;

				try
				{
					shippedConn = connect(dbname);
					shippedConn.Open();
					userConn = connect(s1 + dbname);
					userConn.Open();
					shippedCmd = shippedConn.CreateCommand();
					userCmd = userConn.CreateCommand();
					userCmd.CommandText = shippedCmd.CommandText = @"SELECT version FROM database_version";
					// A user copy whose version query fails, for instance one without
					// database_version, counts as version 0, so any shipped version above 0
					// replaces it. The shipped copy must answer the query.
					try {
						userVersion = (int)userCmd.ExecuteScalar();
					}
					catch (Exception)
					{
						userVersion = 0;
					}
					shippedVersion = (int)shippedCmd.ExecuteScalar();
				}
				finally
				{
					if (shippedConn != null)
					{
						shippedConn.Close();
					}
					if (userConn != null)
					{
						userConn.Close();
					}
				}

				// Example: shipped version 3 with user version 2 replaces the user file with a
				// fresh copy and keeps the old one as _backup_ plus dbname. Equal or lower shipped
				// versions leave the user file untouched.
				if (shippedVersion > userVersion)
				{
					File.Move(s1 + dbname, s1 + "_backup_" + dbname);
					File.Copy(dbname, s1 + dbname);
					File.SetAttributes(s1 + dbname, FileAttributes.Normal);

					OleDbConnection backupConn = null;
					OleDbConnection newConn = null;
					try
					{
						// Both connections are created but not opened here. upgrade receives the
						// new copy and its version first, then the backup and its version. The
						// backup file is deleted only after upgrade returns normally; if upgrade
						// throws, the finally closes the connections and the backup stays on disk.
						backupConn = connect(s1 + "_backup_" + dbname);
						newConn = connect(s1 + dbname);
						upgrade(newConn, shippedVersion, backupConn, userVersion);
						backupConn.Close();
						backupConn = null;
						File.Delete(s1 + "_backup_" + dbname);
					}
					finally
					{
						if (backupConn != null) backupConn.Close();
						if (newConn != null) newConn.Close();
					}
				}
			}
		}

		/// <summary>
		/// inUserDirectory selects the per-user copy prepared by MaybeCopyDatabaseToUserFolder;
		/// otherwise dbname is used as given.
		/// </summary>
		public Dict(string dbname, bool inUserDirectory)
		{
			conn = connect(inUserDirectory ? UserDirectoryDB(dbname) : dbname);
			conn.Open();
		}

		/// <summary>
		/// The supplied connection is opened here, so it must be passed in closed.
		/// </summary>
		public Dict(OleDbConnection conn)
		{
			this.conn = conn;
			this.conn.Open();
		}

		/// <summary>
		/// Adapts a callback with no result to ReadMethod; the returned true has no effect, because
		/// TypeHelper.With reads every row.
		/// </summary>
		public bool withByID<T>(int id, ReadAllMethod<T> read) where T : DBRow, new ()
		{
			return withByID(id, delegate(T row)
			{
				read(row);
				return true;
			});
		}
		public bool withByID<T>(Type type, int id, ReadAllMethod<T> read) where T : DBRow, new ()
		{
			return withByID(type, id, delegate(T row)
			{
				read(row);
				return true;
			});
		}
		public bool withByID<T>(int id, ReadMethod<T> read) where T : DBRow, new ()
		{
			TypeHelper helper = GetHelperForType(typeof(T));
			return helper.With(id, read);
		}
		/// <summary>
		/// The Type argument picks the helper, and so the table and the class instantiated,
		/// independently of T. Instances of that type must be castable to T.
		/// </summary>
		public bool withByID<T>(Type type, int id, ReadMethod<T> read) where T : DBRow, new ()
		{
			TypeHelper helper = GetHelperForType(type);
			return helper.With(id, read);
		}

		public bool @with<T>(ReadAllMethod<T> read) where T : DBRow, new ()
		{
			return @with(delegate(T row)
			{
				read(row);
				return true;
			});
		}
		public bool @with<T>(ReadMethod<T> read) where T : DBRow, new ()
		{
			TypeHelper helper = GetHelperForType(typeof(T));
			return helper.With(read);
		}

		/// <summary>
		/// The log entry is written before the DELETE, recording a removal with the given sync
		/// flag. The row is matched on its id and on every column value.
		/// </summary>
		public void @remove(DBRow row, bool writeLogEntry, bool sync)
		{
			TypeHelper helper = GetHelperForType(row.GetType());
			if (writeLogEntry)
			{
				helper.WriteLogEntry(row, false, sync);
			}
			helper.Remove(row);
		}

		public void insert(DBRow row, bool writeLogEntry, bool sync)
		{
			TypeHelper helper = GetHelperForType(row.GetType());
			if (writeLogEntry)
			{
				helper.WriteLogEntry(row, true, sync);
			}
			helper.Insert(row);
		}

		public List<T> readAllByID<T>(int id) where T : DBRow, new ()
		{
			return readAllByID<T>(typeof(T), id);
		}

		/// <summary>
		/// Collects all rows stored under id into a new list; an id with no rows gives an empty
		/// list.
		/// </summary>
		public List<T> readAllByID<T>(Type type, int id) where T : DBRow, new ()
		{
			TypeHelper helper = GetHelperForType(type);
			List<T> result = new List<T>();
			helper.With(id, delegate(T row)
			{
				result.Add(row);
				return false;
			});
			return result;
		}

		public List<T> readAll<T>() where T : DBRow, new ()
		{
			return readAll<T>(typeof(T));
		}

		public List<T> readAll<T>(Type type) where T : DBRow, new ()
		{
			TypeHelper helper = GetHelperForType(type);
			List<T> result = new List<T>();
			helper.With(delegate(T row)
			{
				result.Add(row);
				return false;
			});
			return result;
		}

		/// <summary>
		/// Each helper is built once per runtime type, and building one prepares seven commands
		/// against conn.
		/// </summary>
		protected TypeHelper GetHelperForType(Type rowType)
		{
			if (!typeHelpers.ContainsKey(rowType)) {
				typeHelpers.Add(rowType, new TypeHelper(rowType, this));
			}
			return typeHelpers[rowType];
		}

		/// <summary>
		/// Applies removals before additions, logging each change with sync set to false.
		/// </summary>
		public void Commit(Reconciliation r)
		{
			foreach (DBRow row in r.removals)
			{
				remove(row, true, false);
			}
			foreach (DBRow row in r.additions)
			{
				insert(row, true, false);
			}
		}

		public void Commit(CollectionReconciliation r)
		{
			if (r.isAddition)
			{
				OleDbCommand cmd = conn.CreateCommand();
				// A new collection takes the highest sense_id in entry_sense plus one, so 41
				// becomes 42. Setting ID copies it into the root row's key field and each
				// dependent row's id, so this must happen before the root and the sub
				// reconciliations are committed.
				cmd.CommandText = "SELECT TOP 1 sense_id FROM entry_sense ORDER BY sense_id DESC";
				cmd.Prepare();
				int greatest = (int) cmd.ExecuteScalar();
				cmd.Dispose();
				r.root.ID = greatest + 1;

				insert(r.root.root, true, false);
			}

			foreach (Reconciliation sub in r.subReconciliations)
			{
				Commit(sub);
			}

			// The root row is removed only after its dependent lists have been committed.
			if (r.isRemoval)
			{
				remove(r.root.root, true, false);
			}
		}

		/// <summary>
		/// Compares the rows stored under id with current, using the rows' Equals and GetHashCode.
		/// Example: stored {a, b} and current {b, c} give removals {a} and additions {c}. Two
		/// stored rows that compare equal make original.Add throw ArgumentException.
		/// </summary>
		public Reconciliation reconcile<T>(Type rowType, int id, List<T> current) where T : DBRow, new ()
		{
			Reconciliation result = new Reconciliation();
			Dictionary<T, bool> original = new Dictionary<T, bool>();
			withByID<T>(rowType, id, delegate(T row)
			{
				if (!current.Contains(row))
				{
					result.removals.Add(row);
				}
				original.Add(row, true);
			});
			foreach (T newRow in current)
			{
				if (!original.ContainsKey(newRow))
				{
					result.additions.Add(newRow);
				}
			}
			return result;
		}

		public Reconciliation reconcile<T>(int id, List<T> current) where T : DBRow, new ()
		{
			return reconcile<T>(typeof(T), id, current);
		}

		/// <summary>
		/// A collection without an ID becomes an addition in which every dependent row is an
		/// addition. Otherwise each list is reconciled against the rows stored under the
		/// collection's ID.
		/// </summary>
		public CollectionReconciliation reconcile(DBCollection collection)
		{
			CollectionReconciliation result = new CollectionReconciliation();
			result.root = collection;
			if (!collection.ID.HasValue)
			{
				result.isAddition = true;
			}
			collection.WithTables(delegate(Type type, List<DBRow> table)
			{
				Reconciliation rec;
				if (result.isAddition)
				{
					rec = new Reconciliation();
					foreach (DBRow row in table)
					{
						rec.additions.Add(row);
					}
				}
				else
				{
					rec = reconcile(type, collection.ID.Value, table);
				}
				result.subReconciliations.Add(rec);
			});
			return result;
		}

		/// <summary>
		/// Returns a prepared command on the shared connection; the caller owns it and binds its
		/// parameters.
		/// </summary>
		public OleDbCommand CreateCmd(string cmdText)
		{
			OleDbCommand cmd = conn.CreateCommand();
			cmd.CommandText = cmdText;
			cmd.Prepare();
			return cmd;
		}

		private bool WithSimpleString(OleDbCommand cmd, string idName, int id, StringReader r)
		{
			return WithSimpleString(cmd, idName, id, null, r);
		}
		/// <summary>
		/// Binds id as the only parameter and hands column 0 of each row to r as a string. When r
		/// is null the rows are still read, and only the return value matters.
		/// </summary>
		private bool WithSimpleString(OleDbCommand cmd, string idName, int id, HasElements doHasElements, StringReader r)
		{
			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@" + idName, id);

			return  With(cmd, doHasElements, delegate(OleDbDataReader reader)
			{
				if (r != null)
				{
					r(reader.GetString(0));
				}
			});
		}

		/// <summary>
		/// doHasElements runs once, before the first row, and only when the command returned rows;
		/// the result is true in exactly that case. The reader is closed even when a callback
		/// throws.
		/// </summary>
		public bool With(OleDbCommand cmd, HasElements doHasElements, ElementReader doElement)
		{
			OleDbDataReader reader = cmd.ExecuteReader();
			try
			{
				if (reader.HasRows)
				{
					if (doHasElements != null)
					{
						doHasElements();
					}
					while (reader.Read())
					{
						doElement(reader);
					}
					return true;
				}
				else
				{
					return false;
				}
			}
			finally
			{
				reader.Close();
			}
		}
    }
}
