// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe), which runs on Windows only.
// It hands the work to SQLite through Microsoft.Data.Sqlite, and does what SQL CE does that the
// profile database's SQL relies on: parameter names match whatever their case, GETDATE() and
// @@identity work, Information_SCHEMA.columns can be asked for a column, UPDATE may name the
// table in SET, ALTER COLUMN (type and NOT NULL, or SET DEFAULT) takes effect, IDENTITY columns
// number themselves, DDL answers -1, values come back typed by their declared column type, and a
// file is only created by SqlCeEngine. A command runs in the transaction it is given; one given
// none fails while its connection has a transaction open, since SQLite cannot run it outside
// that transaction as SQL CE does.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine
    {
        private readonly string _ConnectionString;

        public SqlCeEngine(string connectionString)
        {
            _ConnectionString = connectionString;
        }

        /// <summary>
        /// Creates the empty database file; it must not exist yet.
        /// </summary>
        public void CreateDatabase()
        {
            var builder = new SqliteConnectionStringBuilder(_ConnectionString) { Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false };
            if (IO.File.Exists(builder.DataSource))
            {
                throw new InvalidOperationException("The database file already exists: " + builder.DataSource);
            }
            using (var connection = new SqliteConnection(builder.ToString()))
            {
                connection.Open();
            }
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            var builder = new SqliteConnectionStringBuilder(connectionString) { Mode = SqliteOpenMode.ReadWrite, Pooling = false };
            Inner = new SqliteConnection(builder.ToString());
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            Inner.Open();
            Inner.CreateFunction("GETDATE", () => DateTime.Now);
        }

        public void Close()
        {
            Inner.Close();
        }

        public SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(Inner.BeginTransaction(isolationLevel));
        }

        public void Dispose()
        {
            Close();
            Inner.Dispose();
        }
    }

    public class SqlCeTransaction
    {
        internal readonly SqliteTransaction Inner;

        internal SqlCeTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }
    }

    public class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        /// <summary>
        /// This stub ignores the type and size. The SqlCeParameter of SQL Server Compact keeps them
        /// as its SqlDbType and Size.
        /// </summary>
        public SqlCeParameter(string parameterName, SqlDbType dbType, int size)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class SqlCeParameterCollection
    {
        internal readonly List<SqlCeParameter> Items = new List<SqlCeParameter>();

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            Items.Add(parameter);
            return parameter;
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            return Add(new SqlCeParameter(parameterName, value));
        }

        public void Clear()
        {
            Items.Clear();
        }
    }

    public class SqlCeCommand
    {
        private static readonly Regex InformationSchema = new Regex(@"^\s*select\s+.+?\s+from\s+Information_SCHEMA\.columns\s+where\s+Table_name\s*=\s*'([^']*)'\s+and\s+column_name\s*=\s*'([^']*)'\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex AlterColumn = new Regex(@"^\s*ALTER\s+TABLE\s+(\w+)\s+ALTER\s+COLUMN\s+(\w+)\s+(.+?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Ddl = new Regex(@"^\s*(CREATE|ALTER|DROP)\b", RegexOptions.IgnoreCase);
        private static readonly Regex DefaultClause = new Regex(@"\s*\bDEFAULT\s+(\([^)]*\)|'[^']*'|\S+)", RegexOptions.IgnoreCase);

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction) : this(commandText, connection)
        {
            Transaction = transaction;
        }

        public string CommandText { get; set; }
        public SqlCeConnection Connection { get; set; }
        public SqlCeTransaction Transaction { get; set; }
        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        public int ExecuteNonQuery()
        {
            Match alter = AlterColumn.Match(CommandText);
            if (alter.Success)
            {
                AlterTableColumn(alter.Groups[1].Value, alter.Groups[2].Value, alter.Groups[3].Value);
                return -1;
            }
            using (SqliteCommand command = Prepare(CommandText))
            {
                int rows = command.ExecuteNonQuery();
                return Ddl.IsMatch(CommandText) ? -1 : rows;
            }
        }

        public object ExecuteScalar()
        {
            using (SqlCeDataReader reader = ExecuteReader())
            {
                return reader.Read() ? reader[0] : null;
            }
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(Prepare(CommandText));
        }

        /// <summary>
        /// The SQLite command for SQL CE's SQL, with the parameters bound under the names the
        /// SQL spells them and the command's transaction.
        /// </summary>
        private SqliteCommand Prepare(string sql)
        {
            SqliteCommand command = Connection.Inner.CreateCommand();
            command.Transaction = Transaction?.Inner;
            Match schema = InformationSchema.Match(sql);
            if (schema.Success)
            {
                command.CommandText = "SELECT name AS COLUMN_NAME FROM pragma_table_info($table) WHERE name = $column COLLATE NOCASE";
                command.Parameters.AddWithValue("$table", schema.Groups[1].Value);
                command.Parameters.AddWithValue("$column", schema.Groups[2].Value);
                return command;
            }
            sql = Regex.Replace(sql, @"@@identity", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^(\s*UPDATE\s+\w+\s+SET\s+)\w+\.", "$1", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            command.CommandText = sql;
            foreach (string name in Regex.Matches(sql, @"(?<![@\w])@\w+").Cast<Match>().Select(m => m.Value).Distinct())
            {
                SqlCeParameter parameter = Parameters.Items.FirstOrDefault(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase));
                if (parameter != null)
                {
                    command.Parameters.AddWithValue(name, parameter.Value ?? DBNull.Value);
                }
            }
            return command;
        }

        /// <summary>
        /// SQLite cannot alter a column, so the table is built again with the column's new
        /// definition: "type [NOT] NULL" keeps its default, "SET DEFAULT v" keeps its type. Rows
        /// that break the new definition make it fail, as in SQL CE.
        /// </summary>
        private void AlterTableColumn(string table, string column, string change)
        {
            SqliteCommand read = Prepare("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @table COLLATE NOCASE");
            read.Parameters.AddWithValue("@table", table);
            string create = (string)read.ExecuteScalar();
            int open = create.IndexOf('('), close = create.LastIndexOf(')');
            List<string> columns = SplitColumns(create.Substring(open + 1, close - open - 1));
            int index = columns.FindIndex(c => string.Equals(c.Trim().Split(' ', '\t')[0].Trim('[', ']', '"', '`'), column, StringComparison.OrdinalIgnoreCase));
            string definition = columns[index];
            Match setDefault = Regex.Match(change, @"^SET\s+(DEFAULT\s+.+)$", RegexOptions.IgnoreCase);
            if (setDefault.Success)
            {
                columns[index] = DefaultClause.Replace(definition, "").Trim() + " " + setDefault.Groups[1].Value;
            }
            else
            {
                Match oldDefault = DefaultClause.Match(definition);
                columns[index] = column + " " + change + (oldDefault.Success ? oldDefault.Value : "");
            }

            string rebuilt = table + "_rebuilt";
            SqliteTransaction own = Transaction == null ? Connection.Inner.BeginTransaction() : null;
            foreach (string step in new[]
            {
                "CREATE TABLE " + rebuilt + " (" + string.Join(", ", columns) + ")",
                "INSERT INTO " + rebuilt + " SELECT * FROM " + table,
                "DROP TABLE " + table,
                "ALTER TABLE " + rebuilt + " RENAME TO " + table
            })
            {
                using (SqliteCommand command = Connection.Inner.CreateCommand())
                {
                    command.Transaction = own ?? Transaction.Inner;
                    command.CommandText = step;
                    command.ExecuteNonQuery();
                }
            }
            own?.Commit();
        }

        private static List<string> SplitColumns(string definitions)
        {
            var columns = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < definitions.Length; i++)
            {
                char c = definitions[i];
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0)
                {
                    columns.Add(definitions.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            columns.Add(definitions.Substring(start).Trim());
            return columns;
        }
    }

    public class SqlCeDataReader : IDisposable
    {
        private readonly SqliteCommand _Command;
        private readonly SqliteDataReader _Reader;

        internal SqlCeDataReader(SqliteCommand command)
        {
            _Command = command;
            _Reader = command.ExecuteReader();
        }

        public int FieldCount
        {
            get { return _Reader.FieldCount; }
        }

        public bool Read()
        {
            return _Reader.Read();
        }

        public object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public object this[string name]
        {
            get { return GetValue(_Reader.GetOrdinal(name)); }
        }

        public string GetName(int ordinal)
        {
            return _Reader.GetName(ordinal);
        }

        public bool GetBoolean(int ordinal)
        {
            return (bool)GetValue(ordinal);
        }

        /// <summary>
        /// The value as SQL CE types it by the column's declared type: int as Int32, bit as
        /// Boolean, datetime as DateTime, float as Double, binary as byte[].
        /// </summary>
        public object GetValue(int ordinal)
        {
            if (_Reader.IsDBNull(ordinal))
            {
                return DBNull.Value;
            }
            string type = _Reader.GetDataTypeName(ordinal).ToLowerInvariant();
            if (type.StartsWith("bigint")) return _Reader.GetInt64(ordinal);
            // SQL Server Compact returns tinyint as Byte and smallint as Int16. This stub returns
            // both as Int32, the same as int.
            if (type.StartsWith("int") || type.StartsWith("smallint") || type.StartsWith("tinyint")) return _Reader.GetInt32(ordinal);
            if (type.StartsWith("bit")) return _Reader.GetInt64(ordinal) != 0;
            if (type.StartsWith("datetime")) return _Reader.GetDateTime(ordinal);
            if (type.StartsWith("float") || type.StartsWith("real")) return _Reader.GetDouble(ordinal);
            if (type.StartsWith("image") || type.Contains("binary") || type.StartsWith("blob")) return _Reader.GetFieldValue<byte[]>(ordinal);
            // Any other declared type comes back as SQLite stored it: long, double, string or
            // byte[]. SQL Server Compact instead gives Decimal for numeric and money, and Guid for
            // uniqueidentifier.
            return _Reader.GetValue(ordinal);
        }

        public void Dispose()
        {
            _Reader.Dispose();
            _Command.Dispose();
        }
    }

    public class SqlCeDataAdapter
    {
        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
        {
            SelectCommand = new SqlCeCommand(selectCommandText, connection);
        }

        public SqlCeCommand SelectCommand { get; private set; }

        /// <summary>
        /// Adds the result's rows to the table. A column name the table already has (a join's
        /// second LUT_DataID, say) gets a number after it, so both are kept.
        /// </summary>
        public int Fill(DataTable table)
        {
            SqlCeConnection connection = SelectCommand.Connection;
            bool opened = connection.State != ConnectionState.Open;
            if (opened)
            {
                connection.Open();
            }
            int rows = 0;
            using (SqlCeDataReader reader = SelectCommand.ExecuteReader())
            {
                var columns = new string[reader.FieldCount];
                for (int i = 0; i < columns.Length; i++)
                {
                    string name = reader.GetName(i);
                    for (int n = 1; columns.Take(i).Contains(name, StringComparer.OrdinalIgnoreCase); n++)
                    {
                        name = reader.GetName(i) + n;
                    }
                    columns[i] = name;
                    if (!table.Columns.Contains(name))
                    {
                        // Every column is added as object here. The DataAdapter of the library
                        // types each new column by the reader's field type, so a
                        // DataColumn.DataType check differs.
                        table.Columns.Add(name, typeof(object));
                    }
                }
                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < columns.Length; i++)
                    {
                        row[columns[i]] = reader.GetValue(i);
                    }
                    table.Rows.Add(row);
                    rows++;
                }
            }
            if (opened)
            {
                connection.Close();
            }
            return rows;
        }
    }
}
