// SQL Server stand-in: one database is one SQLite file; statements arrive as T-SQL and leave as TDS tokens.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>An error that goes back to the client as a TDS ERROR token.</summary>
    public sealed class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Class;
        public SqlError(int number, string message, byte severity = 16) : base(message) { Number = number; Class = severity; }
    }

    public sealed class SqlEngine : IDisposable
    {
        private readonly SqliteConnection m_Db;
        private readonly Dictionary<string, List<(string Table, string Type)>> m_Columns = new(StringComparer.OrdinalIgnoreCase);

        public SqlEngine(string file)
        {
            m_Db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, DefaultTimeout = 30, Pooling = false }.ToString());
            m_Db.Open();
            m_Db.CreateCollation("MSSQL", (x, y) => string.Compare(x.TrimEnd(' '), y.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
            m_Db.CreateFunction("GETDATE", () => DateTime.Now.ToString(TSql.DateFormat, CultureInfo.InvariantCulture), false);
            m_Db.CreateFunction("YEAR", (object value) => value == null ? (object)null : ToDate(value).Year);
            m_Db.CreateFunction("K2LEFT", (string value, long count) => value == null ? null : value.Substring(0, (int)Math.Min(count, value.Length)));
            m_Db.CreateFunction("K2CONVERT", (string type, object value) => Convert(type, value, null));
            m_Db.CreateFunction("K2CONVERT", (string type, object value, long style) => Convert(type, value, style));
            m_Db.CreateFunction("K2DATEADD", (string part, long count, object date) => date == null ? null : DateAdd(part, count, ToDate(date)).ToString(TSql.DateFormat, CultureInfo.InvariantCulture));
            LoadCatalog();
            if (m_Columns.ContainsKey("FunctionExpression")) RegisterFunctions();
        }

        private static DateTime DateAdd(string part, long count, DateTime date) => part.ToLowerInvariant() switch
        {
            "year" or "yy" or "yyyy" => date.AddYears((int)count),
            "month" or "mm" or "m" => date.AddMonths((int)count),
            "day" or "dd" or "d" => date.AddDays(count),
            "hour" or "hh" => date.AddHours(count),
            "minute" or "mi" or "n" => date.AddMinutes(count),
            "second" or "ss" or "s" => date.AddSeconds(count),
            _ => throw new SqlError(155, "'" + part + "' is not a recognized datepart option.", 15)
        };

        /// <summary>Scalar functions of the form CREATE FUNCTION name (@p type, …) RETURNS type AS BEGIN RETURN expression END.</summary>
        private void CreateFunction(List<Tok> stmt)
        {
            var solid = stmt.Where(t => t.Kind != Kind.Space).ToList();
            int name = solid.FindIndex(t => t.Upper == "FUNCTION") + 1;
            if (solid[name + 1].Is(".")) name += 2;
            int open = solid.FindIndex(name, t => t.Is("("));
            var parameters = solid.GetRange(open, TSql.Closing(solid, open) - open).Where(t => t.Kind == Kind.Param).Select(t => t.Text);
            int body = solid.FindIndex(t => t.Upper == "RETURN") + 1;
            int end = solid.FindLastIndex(t => t.Upper == "END");
            using var cmd = m_Db.CreateCommand();
            cmd.CommandText = "CREATE TABLE IF NOT EXISTS StandInFunctions (FunctionName TEXT, FunctionParameters TEXT, FunctionExpression TEXT); " +
                              "INSERT INTO StandInFunctions VALUES (@n, @p, @e)";
            cmd.Parameters.AddWithValue("@n", solid[name].Name);
            cmd.Parameters.AddWithValue("@p", string.Join(",", parameters));
            cmd.Parameters.AddWithValue("@e", string.Join(" ", solid.GetRange(body, end - body).Select(t => t.Text)));
            cmd.ExecuteNonQuery();
        }

        private void RegisterFunctions()
        {
            var functions = new List<(string Name, string Parameters, string Expression)>();
            using (var cmd = m_Db.CreateCommand())
            {
                cmd.CommandText = "SELECT FunctionName, FunctionParameters, FunctionExpression FROM StandInFunctions";
                using var reader = cmd.ExecuteReader();
                while (reader.Read()) functions.Add((reader.GetString(0), reader.GetString(1), reader.GetString(2)));
            }
            foreach (var function in functions)
            {
                string[] parameters = function.Parameters.Split(',', StringSplitOptions.RemoveEmptyEntries);
                string select = "SELECT " + TSql.ToSqlite(TSql.Tokenize(function.Expression));
                m_Db.CreateFunction(function.Name, (object[] args) =>
                {
                    using var call = m_Db.CreateCommand();
                    call.CommandText = select;
                    for (int i = 0; i < parameters.Length && i < args.Length; i++) call.Parameters.AddWithValue(parameters[i], args[i] ?? DBNull.Value);
                    return call.ExecuteScalar();
                }, false);
            }
        }

        public void Dispose() => m_Db.Dispose();

        /// <summary>Runs a T-SQL script of CREATE TABLE and other statements, split at GO lines.</summary>
        public void RunScript(string script)
        {
            foreach (string batch in System.Text.RegularExpressions.Regex.Split(script, @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                foreach (List<Tok> stmt in TSql.Split(TSql.Tokenize(batch)))
                {
                    if (stmt.Count > 2 && stmt[0].Upper == "CREATE" && stmt[2].Upper == "FUNCTION")
                    {
                        CreateFunction(stmt);
                        continue;
                    }
                    using var cmd = m_Db.CreateCommand();
                    cmd.CommandText = TSql.ToSqlite(stmt[0].Upper == "CREATE" ? TableForSqlite(stmt) : stmt);
                    cmd.ExecuteNonQuery();
                }
            }
            LoadCatalog();
            if (m_Columns.ContainsKey("FunctionExpression")) RegisterFunctions();
        }

        /// <summary>Character columns compare as SQL Server's default collation does; (max) lengths go.</summary>
        private static List<Tok> TableForSqlite(List<Tok> stmt)
        {
            var result = new List<Tok>();
            int depth = 0;
            bool start = false;
            for (int i = 0; i < stmt.Count; i++)
            {
                Tok t = stmt[i];
                if (t.Is("(")) depth++;
                if (t.Is(")")) depth--;
                if (depth == 1 && (t.Is("(") && !start || t.Is(",")))
                {
                    start = true;
                    result.Add(t);
                    int name = i + 1;
                    while (name < stmt.Count && stmt[name].Kind == Kind.Space) name++;
                    int type = name + 1;
                    while (type < stmt.Count && stmt[type].Kind == Kind.Space) type++;
                    if (type >= stmt.Count || stmt[name].Upper is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK") continue;
                    int after = type + 1;
                    if (after < stmt.Count && stmt[after].Is("(")) after = TSql.Closing(stmt, after) + 1;
                    result.AddRange(stmt.GetRange(i + 1, type - i));
                    if (after > type + 1 && !stmt[type + 2].Text.Equals("max", StringComparison.OrdinalIgnoreCase))
                        result.AddRange(stmt.GetRange(type + 1, after - type - 1));
                    string typeName = stmt[type].Name.ToLowerInvariant();
                    if (typeName.Contains("char") || typeName.Contains("text")) result.Add(new Tok(Kind.Word, " COLLATE MSSQL"));
                    i = after - 1;
                    continue;
                }
                result.Add(t);
            }
            return result;
        }

        private void LoadCatalog()
        {
            m_Columns.Clear();
            var tables = new List<string>();
            using (var cmd = m_Db.CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                using var reader = cmd.ExecuteReader();
                while (reader.Read()) tables.Add(reader.GetString(0));
            }
            foreach (string table in tables)
            {
                using var cmd = m_Db.CreateCommand();
                cmd.CommandText = "SELECT name, type FROM pragma_table_info(@t)";
                cmd.Parameters.AddWithValue("@t", table);
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    if (!m_Columns.TryGetValue(reader.GetString(0), out var list)) m_Columns[reader.GetString(0)] = list = new();
                    list.Add((table, reader.GetString(1)));
                }
            }
        }

        /// <summary>Executes a batch; each statement's results and counts go to the writer.</summary>
        public void Execute(string sql, IDictionary<string, object> parameters, TdsWriter writer, bool rpc)
        {
            List<List<Tok>> statements = TSql.Split(TSql.Tokenize(sql));
            for (int s = 0; s < statements.Count; s++)
            {
                bool last = s == statements.Count - 1;
                List<Tok> stmt = statements[s];
                using var cmd = m_Db.CreateCommand();
                try
                {
                    cmd.CommandText = TSql.ToSqlite(stmt);
                    foreach (Tok p in stmt.Where(t => t.Kind == Kind.Param).DistinctBy(t => t.Text, StringComparer.OrdinalIgnoreCase))
                    {
                        if (parameters == null || !parameters.TryGetValue(p.Text, out object value))
                            throw new SqlError(137, "Must declare the scalar variable \"" + p.Text + "\".", 15);
                        cmd.Parameters.AddWithValue(p.Text, value ?? DBNull.Value);
                    }
                    using SqliteDataReader reader = cmd.ExecuteReader();
                    if (reader.FieldCount > 0)
                    {
                        long rows = WriteResult(reader, stmt, writer);
                        writer.Done(rpc, last, rows, true, 0xC1);
                    }
                    else
                    {
                        int command = Array.IndexOf(new[] { "INSERT", "DELETE", "UPDATE" }, cmd.CommandText.Split(' ', '(')[0].ToUpperInvariant());
                        writer.Done(rpc, last, reader.RecordsAffected, command >= 0, command < 0 ? 0 : 0xC3 + command);
                    }
                }
                catch (Exception ex)
                {
                    SqlError error = ex as SqlError ?? Translate(ex);
                    writer.Error(error.Number, error.Class, error.Message);
                    writer.Done(rpc, true, 0, false, 0, true);
                    return;
                }
            }
            if (statements.Count == 0) writer.Done(rpc, true, 0, false, 0);
        }

        private static SqlError Translate(Exception ex)
        {
            string message = ex is SqliteException sqlite ? sqlite.Message.Replace("SQLite Error " + sqlite.SqliteErrorCode + ": ", "") : ex.Message;
            if (message.Contains("no such table")) return new SqlError(208, "Invalid object name: " + message);
            if (message.Contains("no such column")) return new SqlError(207, "Invalid column name: " + message);
            if (message.Contains("UNIQUE constraint failed")) return new SqlError(2627, "Violation of PRIMARY KEY constraint: " + message, 14);
            if (message.Contains("NOT NULL constraint failed")) return new SqlError(515, "Cannot insert the value NULL: " + message);
            return new SqlError(102, message, 15);
        }

        private long WriteResult(SqliteDataReader reader, List<Tok> stmt, TdsWriter writer)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                rows.Add(row);
            }

            List<List<Tok>> items = TSql.SelectItems(stmt);
            var tables = new HashSet<string>(stmt.Where(t => t.Kind == Kind.Word || t.Kind == Kind.Quoted).Select(t => t.Name), StringComparer.OrdinalIgnoreCase);
            var columns = new TdsColumn[reader.FieldCount];
            for (int i = 0; i < columns.Length; i++)
            {
                string declared = null;
                try { declared = reader.GetDataTypeName(i); } catch (Exception) { }
                if (declared is null or "INTEGER" or "REAL" or "TEXT" or "BLOB" && i < items.Count) declared = Infer(items[i], tables) ?? declared;
                if (declared != null && declared.Contains('(')) declared = declared.Substring(0, declared.IndexOf('('));
                string name = reader.GetName(i);
                if (name.Any(c => !char.IsLetterOrDigit(c) && c != '_')) name = "";
                columns[i] = TdsColumn.For(name, declared, rows.Select(r => r[i]));
            }
            writer.ColumnMetadata(columns);
            foreach (object[] row in rows) writer.Row(columns, row);
            return rows.Count;
        }

        /// <summary>The type SQL Server gives a select item: that of its column, also through ISNULL, MIN, MAX, CONVERT and a scalar subquery.</summary>
        private string Infer(List<Tok> item, HashSet<string> tables)
        {
            var solid = item.Where(t => t.Kind != Kind.Space).ToList();
            if (solid.Count == 0) return null;
            if (solid[0].Is("(") && solid.Count > 1 && solid[1].Upper == "SELECT")
            {
                List<List<Tok>> inner = TSql.SelectItems(solid.GetRange(1, solid.Count - 2));
                return inner.Count > 0 ? Infer(inner[0], tables) : null;
            }
            if (solid[0].Upper == "CASE")
            {
                for (int i = 1, depth = 0; i < solid.Count; i++)
                {
                    if (solid[i].Is("(")) depth++;
                    else if (solid[i].Is(")")) depth--;
                    if (depth != 0 || solid[i].Upper is not ("THEN" or "ELSE")) continue;
                    int end = solid.FindIndex(i + 1, t => t.Upper is "WHEN" or "ELSE" or "END");
                    var branch = solid.GetRange(i + 1, (end < 0 ? solid.Count : end) - i - 1);
                    string type = branch.Count == 1 && branch[0].Kind == Kind.Number ? "int" : branch.Count == 1 && branch[0].Kind == Kind.String ? "varchar" :
                                  branch.Count == 1 && branch[0].Upper == "NULL" ? null : Infer(branch, tables);
                    if (type != null) return type;
                }
                return null;
            }
            if (solid.Count > 2 && solid[1].Is("("))
            {
                string fn = solid[0].Upper;
                int comma = 2, depth = 0;
                for (; comma < solid.Count - 1; comma++)
                {
                    if (solid[comma].Is("(")) depth++;
                    else if (solid[comma].Is(")")) depth--;
                    else if (depth == 0 && solid[comma].Is(",")) break;
                }
                var first = solid.GetRange(2, comma - 2);
                if (fn == "CONVERT") return string.Concat(first.Select(t => t.Text));
                if (fn is "ISNULL" or "IFNULL" or "MIN" or "MAX" or "COALESCE") return Infer(first, tables);
                return null;
            }
            Tok column = solid[^1];
            if ((column.Kind == Kind.Word || column.Kind == Kind.Quoted) && (solid.Count == 1 || (solid.Count == 3 && solid[1].Is("."))) &&
                m_Columns.TryGetValue(column.Name, out var list))
            {
                var match = list.FirstOrDefault(c => tables.Contains(c.Table));
                return (match.Table != null ? match : list[0]).Type;
            }
            return null;
        }

        private static object Convert(string type, object value, long? style)
        {
            if (value == null) return null;
            type = type.ToLowerInvariant();
            if (type.StartsWith("date") || type.StartsWith("smalldate"))
            {
                if (value is string text && style == 101 && DateTime.TryParseExact(text, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime us))
                    return us.ToString(TSql.DateFormat, CultureInfo.InvariantCulture);
                if (value is string text2 && style == 103 && DateTime.TryParseExact(text2, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime eu))
                    return eu.ToString(TSql.DateFormat, CultureInfo.InvariantCulture);
                return ToDate(value).ToString(TSql.DateFormat, CultureInfo.InvariantCulture);
            }
            if (type.Contains("int")) return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads a stored date: the stored form, other ISO forms or yyyyMMdd.</summary>
        public static DateTime ToDate(object value)
        {
            if (value is DateTime d) return d;
            string text = System.Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (DateTime.TryParseExact(text, new[] { TSql.DateFormat, "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd" },
                                       CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed))
                return parsed;
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
