// Stand-in for SQL Server: runs the T-SQL that this project holds on SQLite, one database file
// per SQL Server database, translating what SQLite spells differently.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>An error the way SQL Server reports it: a number and a message.</summary>
    public class SqlError : Exception
    {
        public int Number { get; }

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    /// <summary>What one statement gave: a result set (Columns set) or a count of rows.</summary>
    public class StatementResult
    {
        public List<string> Columns;
        public List<string[]> Rows = new List<string[]>();
        public int RecordsAffected = -1;
    }

    /// <summary>The databases of a data folder: one SQLite file each; master always exists.</summary>
    public class Catalog
    {
        public string DataFolder { get; }

        public Catalog(string dataFolder, IEnumerable<string> databases)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            foreach (string name in new[] { "master" }.Concat(databases).Where(n => Find(n) == null))
            {
                using (var connection = new SqliteConnection("Data Source=" + Path.Combine(DataFolder, name + ".db") + ";Pooling=False"))
                {
                    connection.Open();
                }
            }
        }

        public List<string> Names()
        {
            return Directory.GetFiles(DataFolder, "*.db").Select(Path.GetFileNameWithoutExtension).ToList();
        }

        /// <summary>The database's file, or null; names are matched without regard to case.</summary>
        public string Find(string name)
        {
            string found = Names().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : Path.Combine(DataFolder, found + ".db");
        }
    }

    /// <summary>One client connection's state: its current database and its SQLite connection.</summary>
    public class Session : IDisposable
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private readonly Catalog catalog;
        private readonly string loginDatabase;
        private SqliteConnection connection;

        public string Database { get; private set; }

        public Session(Catalog catalog, string database)
        {
            this.catalog = catalog;
            loginDatabase = database;
            Use(database);
        }

        /// <summary>Switches this connection to another database; error 911 when there is none.</summary>
        public void Use(string name)
        {
            string file = catalog.Find(name);
            if (file == null)
            {
                throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
            }
            connection?.Dispose();
            connection = new SqliteConnection("Data Source=" + file + ";Pooling=False");
            connection.Open();
            Database = Path.GetFileNameWithoutExtension(file);
            Run("CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT NOT NULL)", null);
            Run("CREATE TEMP TABLE sys_databases (name TEXT COLLATE NOCASE)", null);
            foreach (string database in catalog.Names())
            {
                Run("INSERT INTO sys_databases (name) VALUES (@name)", new Dictionary<string, object> { { "@name", database } });
            }
            Run("CREATE TEMP VIEW sys_tables AS SELECT name COLLATE NOCASE AS name FROM main.sqlite_master " +
                "WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name <> '__procedures'", null);
            Run("CREATE TEMP VIEW sys_objects AS SELECT name, type COLLATE NOCASE AS type FROM " +
                "(SELECT name, 'P' AS type FROM main.__procedures UNION ALL SELECT name, 'U' FROM sys_tables)", null);
        }

        /// <summary>The reset flag of a pooled connection: back to the database of the login.</summary>
        public void Reset()
        {
            // Only the current database is restored in this stub. SQL Server's connection reset
            // also drops the session's temporary tables, rolls back open transactions and restores
            // session settings.
            if (!string.Equals(Database, loginDatabase, StringComparison.OrdinalIgnoreCase))
            {
                Use(loginDatabase);
            }
        }

        /// <summary>A SQL batch: a procedure definition, or statements run one by one.</summary>
        public List<StatementResult> ExecuteBatch(string sql)
        {
            Match create = Regex.Match(sql, @"^\s*CREATE\s+(OR\s+ALTER\s+)?PROC(EDURE)?\s+(?<name>[\[\]\w\.]+)", Options);
            if (create.Success)
            {
                string name = ObjectName(create.Groups["name"].Value);
                bool exists = Run("SELECT name FROM __procedures WHERE name = @name", new Dictionary<string, object> { { "@name", name } }).Rows.Count > 0;
                if (exists && !create.Groups[1].Success)
                {
                    throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
                }
                // CREATE PROCEDURE only stores the batch's text here, so its body is first parsed
                // when the procedure is called. SQL Server parses the body when the procedure is
                // created.
                Run("INSERT OR REPLACE INTO __procedures (name, definition) VALUES (@name, @definition)",
                    new Dictionary<string, object> { { "@name", name }, { "@definition", sql } });
                return new List<StatementResult> { new StatementResult() };
            }
            return ExecuteStatements(sql, new Dictionary<string, object>());
        }

        /// <summary>
        /// Calls a stored procedure: each parameter takes the call's value or its default, and a
        /// parameter with neither is an error, as in SQL Server.
        /// </summary>
        public List<StatementResult> ExecuteProcedure(string procedureName, Dictionary<string, object> arguments)
        {
            string name = ObjectName(procedureName);
            StatementResult found = Run("SELECT definition FROM __procedures WHERE name = @name", new Dictionary<string, object> { { "@name", name } });
            if (found.Rows.Count == 0)
            {
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            }
            Match definition = Regex.Match(found.Rows[0][0],
                @"^\s*CREATE\s+(OR\s+ALTER\s+)?PROC(EDURE)?\s+[\[\]\w\.]+(?<parameters>.*?)\bAS\b(?<body>.*)$", Options);
            var given = new Dictionary<string, object>(arguments, StringComparer.OrdinalIgnoreCase);
            var bound = new Dictionary<string, object>();
            foreach (Match parameter in Regex.Matches(definition.Groups["parameters"].Value,
                         @"(?<name>@\w+)\s+\w+(\s*\([^)]*\))?(\s*=\s*(?<default>'[^']*'|[^,\s)]+))?", Options))
            {
                string parameterName = parameter.Groups["name"].Value;
                // An argument that names no declared parameter is silently ignored here, whereas
                // SQL Server fails the call with error 8145.
                if (given.ContainsKey(parameterName))
                {
                    bound[parameterName] = given[parameterName];
                }
                else if (parameter.Groups["default"].Success)
                {
                    bound[parameterName] = Literal(parameter.Groups["default"].Value);
                }
                else
                {
                    throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '" + parameterName + "', which was not supplied.");
                }
            }
            string body = definition.Groups["body"].Value.Trim();
            Match block = Regex.Match(body, @"^BEGIN\b(?<inner>.*)\bEND\s*;?$", Options);
            return ExecuteStatements(block.Success ? block.Groups["inner"].Value : body, bound);
        }

        /// <summary>Runs the statements of a batch or body, split at semicolons outside quotes.</summary>
        public List<StatementResult> ExecuteStatements(string sql, Dictionary<string, object> parameters)
        {
            var results = new List<StatementResult>();
            foreach (string statement in Split(sql))
            {
                Match use = Regex.Match(statement, @"^USE\s+\[?(?<name>\w+)\]?$", Options);
                if (use.Success)
                {
                    Use(use.Groups["name"].Value);
                    results.Add(new StatementResult());
                }
                else
                {
                    results.Add(Run(Translate(statement), parameters));
                }
            }
            return results;
        }

        /// <summary>Rewrites T-SQL where SQLite spells it differently.</summary>
        public static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\s*\.\s*", "", Options);
            sql = Regex.Replace(sql, @"\bsys\s*\.\s*(\w+)", m => "sys_" + m.Groups[1].Value.ToLowerInvariant(), Options);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", Options);
            sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", Options);
            sql = Regex.Replace(sql, @"\b(BIG)?INT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?(\s+PRIMARY\s+KEY)?",
                "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
            sql = Regex.Replace(sql, @"@\w+", m => m.Value.ToLowerInvariant());
            // TOP is rewritten only when the statement itself begins with SELECT TOP. A TOP in a
            // subquery, or in UPDATE or DELETE, reaches SQLite unchanged, while SQL Server accepts
            // all of them.
            Match top = Regex.Match(sql, @"^(?<select>\s*SELECT\s+(DISTINCT\s+)?)TOP\s*\(?\s*(?<count>\d+)\s*\)?", Options);
            if (top.Success)
            {
                sql = top.Groups["select"].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups["count"].Value;
            }
            return sql;
        }

        private StatementResult Run(string sql, Dictionary<string, object> parameters)
        {
            var result = new StatementResult();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var parameter in parameters ?? new Dictionary<string, object>())
                {
                    command.Parameters.AddWithValue(parameter.Key.ToLowerInvariant(), parameter.Value ?? DBNull.Value);
                }
                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount > 0)
                        {
                            result.Columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                            while (reader.Read())
                            {
                                // Every value comes back as text in this stub, so the column types
                                // SQL Server would keep are lost. The TDS side then sends every
                                // column as nvarchar.
                                result.Rows.Add(Enumerable.Range(0, reader.FieldCount)
                                    .Select(i => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))
                                    .ToArray());
                            }
                        }
                        result.RecordsAffected = reader.RecordsAffected;
                    }
                }
                catch (SqliteException e)
                {
                    // SQLite's message is passed through, and every failure except "already
                    // exists" gets the number 50000. SQL Server's own numbers, such as 208 for an
                    // unknown object or 2627 for a duplicate key, are not reproduced.
                    throw new SqlError(e.Message.Contains("already exists") ? 2714 : 50000, e.Message);
                }
            }
            return result;
        }

        private static IEnumerable<string> Split(string sql)
        {
            int start = 0;
            char quote = '\0';
            for (int i = 0; i <= sql.Length; i++)
            {
                char c = i < sql.Length ? sql[i] : ';';
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '[')
                {
                    quote = ']';
                }
                else if (c == ';')
                {
                    string statement = sql.Substring(start, i - start).Trim();
                    if (statement.Length > 0)
                    {
                        yield return statement;
                    }
                    start = i + 1;
                }
            }
        }

        private static string ObjectName(string name)
        {
            return Translate(name).Trim('[', ']');
        }

        private static object Literal(string text)
        {
            if (text.StartsWith("'"))
            {
                return text.Trim('\'');
            }
            if (text.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            connection?.Dispose();
        }
    }
}
