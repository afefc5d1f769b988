// SQL Server stand-in: rewrites the T-SQL the suite sends into SQLite statements.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
    public enum Kind { Word, Quoted, String, Number, Param, Op, Space }

    public sealed class Tok
    {
        public Kind Kind;
        public string Text;
        public Tok(Kind kind, string text) { Kind = kind; Text = text; }
        public string Upper => Kind == Kind.Word ? Text.ToUpperInvariant() : null;
        public string Name => Kind == Kind.Quoted ? Text.Substring(1, Text.Length - 2) : Text;
        public bool Is(string op) => (Kind == Kind.Op || Kind == Kind.Word) && string.Equals(Text, op, StringComparison.OrdinalIgnoreCase);
        public override string ToString() => Text;
    }

    /// <summary>
    /// The statement forms the suite sends: TOP, ISNULL, LEFT, CONVERT, DATEADD, GETDATE, YEAR, string '+', [dbo]., IF NOT EXISTS … INSERT,
    /// batches of statements without ';', and the sentinel date literal 'yyyyMMdd'.
    /// </summary>
    public static class TSql
    {
        public const string DateFormat = "yyyy-MM-ddTHH:mm:ss";
        private static readonly string[] Starters = { "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "CREATE" };

        public static List<Tok> Tokenize(string sql)
        {
            var toks = new List<Tok>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                    toks.Add(new Tok(Kind.Space, " "));
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    int q = i++;
                    while (i < sql.Length && !(sql[i] == '\'' && (i + 1 >= sql.Length || sql[i + 1] != '\''))) i += sql[i] == '\'' ? 2 : 1;
                    i++;
                    toks.Add(new Tok(Kind.String, sql.Substring(q, Math.Min(i, sql.Length) - q)));
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    i++;
                    while (i < sql.Length && !(sql[i] == close && (i + 1 >= sql.Length || sql[i + 1] != close))) i += sql[i] == close ? 2 : 1;
                    i++;
                    toks.Add(new Tok(Kind.Quoted, "[" + sql.Substring(start + 1, Math.Min(i, sql.Length) - start - 2).Replace("]]", "]") + "]"));
                }
                else if (c == '@')
                {
                    i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    toks.Add(new Tok(Kind.Param, sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    toks.Add(new Tok(Kind.Number, sql.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$')) i++;
                    toks.Add(new Tok(Kind.Word, sql.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
                    if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "||") i += 2; else i++;
                    toks.Add(new Tok(Kind.Op, sql.Substring(start, i - start)));
                }
            }
            return toks;
        }

        /// <summary>Splits a batch into statements: at ';' and at each statement keyword that does not continue the current one.</summary>
        public static List<List<Tok>> Split(List<Tok> toks)
        {
            var result = new List<List<Tok>>();
            var current = new List<Tok>();
            int depth = 0;
            bool ifBody = false;
            string prevWord = null;
            foreach (Tok t in toks)
            {
                if (t.Is("(")) depth++;
                if (t.Is(")")) depth--;
                if (depth == 0 && t.Is(";"))
                {
                    Close(result, ref current);
                    ifBody = false;
                    continue;
                }
                if (depth == 0 && t.Kind == Kind.Word && Array.IndexOf(Starters, t.Upper) >= 0)
                {
                    string first = current.FirstOrDefault(x => x.Kind != Kind.Space)?.Upper;
                    bool continues = first == null ||
                        (t.Upper == "SELECT" && (first == "INSERT" || first == "CREATE" || prevWord == "UNION" || prevWord == "ALL" || (first == "IF" && ifBody))) ||
                        (first == "IF" && !ifBody);
                    if (first == "IF" && !ifBody && t.Upper != "SELECT") ifBody = true;
                    if (!continues)
                    {
                        Close(result, ref current);
                        ifBody = false;
                    }
                }
                if (t.Kind == Kind.Word) prevWord = t.Upper;
                current.Add(t);
            }
            Close(result, ref current);
            return result;
        }

        private static void Close(List<List<Tok>> result, ref List<Tok> current)
        {
            if (current.Any(x => x.Kind != Kind.Space)) result.Add(Trim(current));
            current = new List<Tok>();
        }

        private static List<Tok> Trim(List<Tok> toks)
        {
            int a = 0, b = toks.Count;
            while (a < b && toks[a].Kind == Kind.Space) a++;
            while (b > a && toks[b - 1].Kind == Kind.Space) b--;
            return toks.GetRange(a, b - a);
        }

        private static int NextSolid(List<Tok> toks, int i)
        {
            while (i < toks.Count && toks[i].Kind == Kind.Space) i++;
            return i;
        }

        /// <summary>Index of the ')' that closes the '(' at <paramref name="open"/>.</summary>
        public static int Closing(List<Tok> toks, int open)
        {
            int depth = 0;
            for (int i = open; i < toks.Count; i++)
            {
                if (toks[i].Is("(")) depth++;
                else if (toks[i].Is(")") && --depth == 0) return i;
            }
            throw new FormatException("Incorrect syntax: missing ')'.");
        }

        /// <summary>Rewrites one statement into SQLite.</summary>
        public static string ToSqlite(List<Tok> stmt)
        {
            stmt = RewriteIfNotExists(stmt);
            var sb = new StringBuilder();
            var limits = new Dictionary<int, string>();
            int depth = 0;
            string prevWord = null;
            for (int i = 0; i < stmt.Count; i++)
            {
                Tok t = stmt[i];
                int next = NextSolid(stmt, i + 1);
                bool call = next < stmt.Count && stmt[next].Is("(");
                if ((t.Upper == "DBO" || (t.Kind == Kind.Quoted && t.Name.Equals("dbo", StringComparison.OrdinalIgnoreCase))) && next < stmt.Count && stmt[next].Is("."))
                {
                    i = next;
                    continue;
                }
                if (t.Upper == "TOP" && (prevWord == "SELECT" || prevWord == "DISTINCT"))
                {
                    int n = next;
                    string count;
                    if (stmt[n].Is("("))
                    {
                        int close = Closing(stmt, n);
                        count = string.Concat(stmt.GetRange(n + 1, close - n - 1).Select(x => x.Text));
                        i = close;
                    }
                    else
                    {
                        count = stmt[n].Text;
                        i = n;
                    }
                    limits[depth] = count.Trim();
                    continue;
                }
                if (t.Is("("))
                {
                    depth++;
                }
                else if (t.Is(")"))
                {
                    if (limits.Remove(depth, out string limit)) sb.Append(" LIMIT ").Append(limit);
                    depth--;
                }

                if (t.Upper == "ISNULL" && call) sb.Append("IFNULL");
                else if (t.Upper == "LEFT" && call) sb.Append("K2LEFT");
                else if ((t.Upper == "CONVERT" || t.Upper == "DATEADD") && call)
                {
                    int comma = next + 1, d = 0;
                    for (; comma < stmt.Count; comma++)
                    {
                        if (stmt[comma].Is("(")) d++;
                        else if (stmt[comma].Is(")")) d--;
                        else if (d == 0 && stmt[comma].Is(",")) break;
                    }
                    string type = string.Concat(stmt.GetRange(next + 1, comma - next - 1).Select(x => x.Text)).Trim();
                    sb.Append("K2").Append(t.Upper).Append("('").Append(type).Append("',");
                    i = comma;
                    depth++;
                }
                else if (t.Is("+")) sb.Append("||");
                else if (t.Kind == Kind.String) sb.Append(Literal(t.Text));
                else sb.Append(t.Text);

                if (t.Kind == Kind.Word) prevWord = t.Upper;
            }
            if (limits.Remove(0, out string last)) sb.Append(" LIMIT ").Append(last);
            return sb.ToString();
        }

        /// <summary>IF [NOT] EXISTS (query) INSERT INTO t (cols) VALUES (vals) → INSERT INTO t (cols) SELECT vals WHERE [NOT] EXISTS (query).</summary>
        private static List<Tok> RewriteIfNotExists(List<Tok> stmt)
        {
            if (stmt.Count == 0 || stmt[0].Upper != "IF") return stmt;
            int i = NextSolid(stmt, 1);
            bool not = stmt[i].Upper == "NOT";
            if (not) i = NextSolid(stmt, i + 1);
            if (stmt[i].Upper != "EXISTS") throw new NotSupportedException("Only IF [NOT] EXISTS (…) INSERT … is supported.");
            int open = NextSolid(stmt, i + 1);
            int close = Closing(stmt, open);
            List<Tok> condition = stmt.GetRange(open, close - open + 1);
            List<Tok> body = Trim(stmt.GetRange(close + 1, stmt.Count - close - 1));
            int values = body.FindIndex(t => t.Upper == "VALUES");
            if (body.Count == 0 || body[0].Upper != "INSERT" || values < 0) throw new NotSupportedException("Only IF [NOT] EXISTS (…) INSERT … VALUES (…) is supported.");
            int vOpen = NextSolid(body, values + 1);
            int vClose = Closing(body, vOpen);
            var result = body.GetRange(0, values);
            result.Add(new Tok(Kind.Word, "SELECT"));
            result.Add(new Tok(Kind.Space, " "));
            result.AddRange(body.GetRange(vOpen + 1, vClose - vOpen - 1));
            result.Add(new Tok(Kind.Space, " "));
            result.Add(new Tok(Kind.Word, "WHERE"));
            result.Add(new Tok(Kind.Space, " "));
            if (not) { result.Add(new Tok(Kind.Word, "NOT")); result.Add(new Tok(Kind.Space, " ")); }
            result.Add(new Tok(Kind.Word, "EXISTS"));
            result.AddRange(condition);
            return result;
        }

        /// <summary>A string literal, with the 'yyyyMMdd' date form turned into the stored date form.</summary>
        private static string Literal(string text)
        {
            string value = text.Substring(1, text.Length - 2);
            if (value.Length == 8 && DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                return "'" + date.ToString(DateFormat, CultureInfo.InvariantCulture) + "'";
            return text;
        }

        /// <summary>The items of the outermost select list, each as its tokens without its alias.</summary>
        public static List<List<Tok>> SelectItems(List<Tok> stmt)
        {
            var items = new List<List<Tok>>();
            int select = stmt.FindIndex(t => t.Upper == "SELECT");
            if (select < 0) return items;
            var item = new List<Tok>();
            int depth = 0;
            for (int i = select + 1; i < stmt.Count; i++)
            {
                Tok t = stmt[i];
                if (depth == 0 && (t.Upper == "FROM" || t.Upper == "WHERE" || t.Upper == "ORDER" || t.Upper == "GROUP" || t.Upper == "UNION")) break;
                if (depth == 0 && item.Count == 0 && (t.Upper == "DISTINCT" || t.Upper == "TOP"))
                {
                    if (t.Upper == "TOP")
                    {
                        int n = NextSolid(stmt, i + 1);
                        i = stmt[n].Is("(") ? Closing(stmt, n) : n;
                    }
                    continue;
                }
                if (t.Is("(")) depth++;
                if (t.Is(")")) depth--;
                if (depth == 0 && t.Is(","))
                {
                    items.Add(WithoutAlias(Trim(item)));
                    item = new List<Tok>();
                    continue;
                }
                item.Add(t);
            }
            if (item.Any(x => x.Kind != Kind.Space)) items.Add(WithoutAlias(Trim(item)));
            return items;
        }

        private static List<Tok> WithoutAlias(List<Tok> item)
        {
            int n = item.Count;
            if (n >= 3 && (item[n - 1].Kind == Kind.Quoted || (item[n - 1].Kind == Kind.Word && item[n - 1].Upper != "END")) && item[n - 2].Kind == Kind.Space)
                return Trim(item.GetRange(0, item[n - 3].Upper == "AS" ? n - 3 : n - 2));
            return item;
        }
    }
}
