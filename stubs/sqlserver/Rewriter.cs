// The T-SQL forms the program sends, rewritten for SQLite: a token list per statement.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public enum TokenKind
    {
        Word,
        Name,
        Str,
        Num,
        Sym
    }

    public class Token
    {
        public TokenKind Kind;
        public string Text;
        public bool Space;

        public Token(TokenKind kind, string text, bool space)
        {
            Kind = kind;
            Text = text;
            Space = space;
        }

        public bool Is(string word)
        {
            return (Kind == TokenKind.Word || Kind == TokenKind.Sym) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsName
        {
            get
            {
                return Kind == TokenKind.Word || Kind == TokenKind.Name;
            }
        }

        public override string ToString()
        {
            switch (Kind)
            {
                case TokenKind.Name:
                    return "\"" + Text.Replace("\"", "\"\"") + "\"";
                case TokenKind.Str:
                    return "'" + Text.Replace("'", "''") + "'";
                default:
                    return Text;
            }
        }
    }

    public static class Rewriter
    {
        private static readonly string[] StatementStarts = { "INSERT", "UPDATE", "DELETE", "EXEC", "EXECUTE", "DECLARE", "CREATE", "DROP", "TRUNCATE", "USE", "PRINT", "BEGIN", "COMMIT", "ROLLBACK" };

        public static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            bool space = false;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c))
                {
                    space = true;
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                    {
                        i++;
                    }
                    space = true;
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    space = true;
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'')
                {
                    i++;
                    c = '\'';
                }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    StringBuilder sb = new StringBuilder();
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == close)
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == close)
                            {
                                sb.Append(close);
                                i += 2;
                                continue;
                            }
                            break;
                        }
                        sb.Append(sql[i]);
                        i++;
                    }
                    i++;
                    tokens.Add(new Token(c == '\'' ? TokenKind.Str : TokenKind.Name, sb.ToString(), space));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    int start = i;
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.'))
                    {
                        i++;
                    }
                    if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < sql.Length && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < sql.Length && char.IsDigit(sql[i]))
                        {
                            i++;
                        }
                    }
                    tokens.Add(new Token(TokenKind.Num, sql.Substring(start, i - start), space));
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    int start = i;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
                    {
                        i++;
                    }
                    tokens.Add(new Token(TokenKind.Word, sql.Substring(start, i - start), space));
                }
                else
                {
                    string two = i + 1 < sql.Length ? sql.Substring(i, 2) : "";
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||")
                    {
                        tokens.Add(new Token(TokenKind.Sym, two, space));
                        i += 2;
                    }
                    else
                    {
                        tokens.Add(new Token(TokenKind.Sym, c.ToString(), space));
                        i++;
                    }
                }
                space = false;
            }
            return tokens;
        }

        public static string Join(List<Token> tokens)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < tokens.Count; i++)
            {
                if (i > 0 && tokens[i].Space)
                {
                    sb.Append(' ');
                }
                sb.Append(tokens[i].ToString());
            }
            return sb.ToString();
        }

        // Splits a batch into statements: at ';' and GO, and where a statement keyword starts a new
        // statement at the outer level (T-SQL needs no separator).
        public static List<List<Token>> Split(List<Token> tokens)
        {
            List<List<Token>> result = new List<List<Token>>();
            List<Token> current = new List<Token>();
            int depth = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                if (depth == 0 && (t.Is(";") || t.Is("GO")))
                {
                    Flush(result, ref current);
                    continue;
                }
                if (depth == 0 && current.Count > 0 && t.Kind == TokenKind.Word && StartsStatement(current, t, i + 1 < tokens.Count ? tokens[i + 1] : null))
                {
                    Flush(result, ref current);
                }
                if (t.Is("("))
                {
                    depth++;
                }
                else if (t.Is(")"))
                {
                    depth--;
                }
                current.Add(t);
            }
            Flush(result, ref current);
            return result;
        }

        private static void Flush(List<List<Token>> result, ref List<Token> current)
        {
            if (current.Count > 0)
            {
                result.Add(current);
                current = new List<Token>();
            }
        }

        private static bool StartsStatement(List<Token> current, Token t, Token next)
        {
            Token first = current[0];
            Token prev = current[current.Count - 1];
            if (first.Is("CREATE") && !t.Is("CREATE") || first.Is("BEGIN") && (t.Is("TRAN") || t.Is("TRANSACTION")))
            {
                return false;
            }
            if (t.Is("SET"))
            {
                if (first.Is("UPDATE") && !current.Any(x => x.Is("SET")))
                {
                    return false;
                }
                return !prev.Is("ON");
            }
            if (t.Is("SELECT"))
            {
                if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS"))
                {
                    return false;
                }
                if (first.Is("INSERT") && !current.Any(x => x.Is("VALUES") || x.Is("SELECT")))
                {
                    return false;
                }
                return true;
            }
            if (t.Is("DELETE") && prev.Is("ON"))
            {
                return false;
            }
            if (t.Is("INSERT") && prev.Is("BULK"))
            {
                return false;
            }
            return StatementStarts.Any(s => t.Is(s));
        }

        // Rewrites one statement for SQLite. schema answers the table questions (identity and bit columns).
        public static string ToSqlite(List<Token> input, SchemaInfo schema)
        {
            List<Token> t = new List<Token>(input);

            for (int i = 0; i < t.Count; i++)
            {
                // dbo.x, [dbo].[x] and ..x lose their qualifier; sys.x and INFORMATION_SCHEMA.x name views.
                if (i + 1 < t.Count && t[i].IsName && t[i].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && t[i + 1].Is("."))
                {
                    t[i + 2].Space = t[i].Space;
                    t.RemoveRange(i, 2);
                    i--;
                    continue;
                }
                if (i + 2 < t.Count && t[i].IsName && (t[i].Text.Equals("sys", StringComparison.OrdinalIgnoreCase) || t[i].Text.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)) && t[i + 1].Is(".") && t[i + 2].IsName)
                {
                    t[i] = new Token(TokenKind.Word, (t[i].Text + "_" + t[i + 2].Text).ToLowerInvariant(), t[i].Space);
                    t.RemoveRange(i + 1, 2);
                    continue;
                }
            }

            for (int i = 0; i < t.Count; i++)
            {
                Token k = t[i];
                bool call = i + 1 < t.Count && t[i + 1].Is("(") && k.Kind == TokenKind.Word;
                if (k.Kind == TokenKind.Word && k.Text.StartsWith("@@"))
                {
                    string v = k.Text.ToUpperInvariant();
                    if (v == "@@IDENTITY")
                    {
                        Replace(t, i, 1, "last_insert_rowid ( )");
                    }
                    else if (v == "@@ROWCOUNT")
                    {
                        // @@ROWCOUNT maps to SQLite changes(), which counts only rows changed by
                        // the latest INSERT, UPDATE or DELETE; SQL Server's @@ROWCOUNT also counts
                        // rows returned by a SELECT and is reset by most statements.
                        Replace(t, i, 1, "changes ( )");
                    }
                    else if (v == "@@VERSION")
                    {
                        // @@VERSION becomes a fixed string literal in this stub, whereas SQL
                        // Server returns a description of its own product, version and build.
                        t[i] = new Token(TokenKind.Str, "SQL Server stand-in on SQLite", k.Space);
                    }
                    else
                    {
                        // Any other @@ variable, such as @@TRANCOUNT or @@ERROR, becomes the
                        // constant 0 here, while SQL Server reports its current value for the
                        // session.
                        t[i] = new Token(TokenKind.Num, "0", k.Space);
                    }
                }
                else if (call && (k.Is("GETDATE") || k.Is("SYSDATETIME") || k.Is("GETUTCDATE")))
                {
                    int end = i + 3;
                    if (end + 1 < t.Count && (t[end].Is("-") || t[end].Is("+")) && t[end + 1].Kind == TokenKind.Num)
                    {
                        string days = (t[end].Is("-") ? "-" : "") + t[end + 1].Text;
                        Replace(t, i, end + 2 - i, "tsql_adddays ( tsql_now ( ) , " + days + " )");
                    }
                    else
                    {
                        t[i] = new Token(TokenKind.Word, "tsql_now", k.Space);
                    }
                }
                else if (call && k.Is("ISNULL"))
                {
                    t[i] = new Token(TokenKind.Word, "ifnull", k.Space);
                }
                else if (call && k.Is("LEN"))
                {
                    // SQL Server's LEN ignores trailing spaces, while SQLite's length counts them,
                    // so 'ab  ' gives 2 in SQL Server and 4 here.
                    t[i] = new Token(TokenKind.Word, "length", k.Space);
                }
                else if (call && k.Is("OBJECT_ID"))
                {
                    t[i] = new Token(TokenKind.Word, "tsql_object_id", k.Space);
                }
                else if (call && k.Is("SCOPE_IDENTITY"))
                {
                    // SCOPE_IDENTITY() becomes last_insert_rowid(), which is not limited to the
                    // current scope and gives 0 rather than NULL when nothing was inserted, unlike
                    // SQL Server.
                    t[i] = new Token(TokenKind.Word, "last_insert_rowid", k.Space);
                }
                else if (call && k.Is("CONVERT"))
                {
                    // CONVERT(type, expr[, style]) -> tsql_convert('type', expr[, style])
                    int comma = i + 2;
                    while (comma < t.Count && !t[comma].Is(","))
                    {
                        if (t[comma].Is("("))
                        {
                            while (!t[comma].Is(")"))
                            {
                                comma++;
                            }
                        }
                        comma++;
                    }
                    string type = Join(t.GetRange(i + 2, comma - i - 2)).Replace(" ", "");
                    t.RemoveRange(i + 2, comma - i - 2);
                    t.Insert(i + 2, new Token(TokenKind.Str, type, false));
                    t[i] = new Token(TokenKind.Word, "tsql_convert", k.Space);
                }
                else if (call && k.Is("CAST"))
                {
                    // CAST(expr AS type) -> tsql_convert('type', expr)
                    int close = Match(t, i + 1);
                    int asAt = close;
                    int depth = 0;
                    for (int j = i + 2; j < close; j++)
                    {
                        if (t[j].Is("(")) depth++;
                        else if (t[j].Is(")")) depth--;
                        else if (depth == 0 && t[j].Is("AS")) asAt = j;
                    }
                    string type = Join(t.GetRange(asAt + 1, close - asAt - 1)).Replace(" ", "");
                    t.RemoveRange(asAt, close - asAt);
                    t.Insert(i + 2, new Token(TokenKind.Str, type, false));
                    t.Insert(i + 3, new Token(TokenKind.Sym, ",", false));
                    t[i] = new Token(TokenKind.Word, "tsql_convert", k.Space);
                }
                else if (k.Is("TOP") && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT")))
                {
                    // SELECT TOP n ... -> SELECT ... LIMIT n, at the end of that SELECT's level.
                    string n;
                    int len;
                    // The limit is always a single token, so TOP (@a + 1) keeps only @a, and TOP
                    // 10 PERCENT leaves the word PERCENT in the statement; SQL Server evaluates
                    // the whole expression and limits by share of rows for PERCENT.
                    if (t[i + 1].Is("("))
                    {
                        n = t[i + 2].Text;
                        len = 4;
                    }
                    else
                    {
                        n = t[i + 1].Text;
                        len = 2;
                    }
                    t.RemoveRange(i, len);
                    int depth = 0;
                    int end = i;
                    while (end < t.Count && !(depth == 0 && (t[end].Is(")") || t[end].Is("UNION"))))
                    {
                        if (t[end].Is("(")) depth++;
                        else if (t[end].Is(")")) depth--;
                        end++;
                    }
                    t.Insert(end, new Token(TokenKind.Word, "LIMIT", true));
                    t.Insert(end + 1, new Token(TokenKind.Num, n, true));
                    i--;
                }
                else if (k.Is("+") && ((i > 0 && t[i - 1].Kind == TokenKind.Str) || (i + 1 < t.Count && t[i + 1].Kind == TokenKind.Str)))
                {
                    // Only a + next to a string literal becomes ||; two columns or variables
                    // joined with + stay +, which SQLite adds as numbers, whereas SQL Server
                    // concatenates string operands.
                    t[i] = new Token(TokenKind.Sym, "||", k.Space);
                }
                else if (k.Kind == TokenKind.Str && (k.Text.Equals("true", StringComparison.OrdinalIgnoreCase) || k.Text.Equals("false", StringComparison.OrdinalIgnoreCase)))
                {
                    // col = 'true' on a bit column compares with 1.
                    Token other = null;
                    if (i >= 2 && (t[i - 1].Is("=") || t[i - 1].Is("<>") || t[i - 1].Is("!=")))
                    {
                        other = t[i - 2];
                    }
                    else if (i + 2 < t.Count && (t[i + 1].Is("=") || t[i + 1].Is("<>") || t[i + 1].Is("!=")))
                    {
                        other = t[i + 2];
                    }
                    if (other != null && other.IsName && schema.IsBitColumn(other.Text))
                    {
                        t[i] = new Token(TokenKind.Num, k.Text.Equals("true", StringComparison.OrdinalIgnoreCase) ? "1" : "0", k.Space);
                    }
                }
                else if (k.Is("WITH") && i + 2 < t.Count && t[i + 1].Is("(") && t[i + 2].Is("NOLOCK"))
                {
                    t.RemoveRange(i, 4);
                    i--;
                }
            }

            // A UNION's ORDER BY names result columns: each name becomes the position of its column.
            if (t.Any(x => x.Is("UNION")))
            {
                OrderUnionByPosition(t);
            }

            // INSERT INTO T VALUES / SELECT on a table with an identity column: name the other columns.
            if (t.Count > 3 && t[0].Is("INSERT"))
            {
                int at = t[1].Is("INTO") ? 2 : 1;
                if (at + 1 < t.Count && (t[at + 1].Is("VALUES") || t[at + 1].Is("SELECT")))
                {
                    List<string> columns = schema.InsertColumns(t[at].Text);
                    if (columns != null)
                    {
                        List<Token> list = Tokenize("(" + string.Join(",", columns.Select(c => "[" + c + "]")) + ")");
                        list[0].Space = true;
                        t.InsertRange(at + 1, list);
                    }
                }
            }
            return Join(t);
        }

        private static void OrderUnionByPosition(List<Token> t)
        {
            int orderAt = -1;
            int depth = 0;
            int selectAt = -1;
            int fromAt = -1;
            for (int i = 0; i + 1 < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
                else if (depth == 0 && t[i].Is("SELECT") && selectAt < 0) selectAt = i;
                else if (depth == 0 && t[i].Is("FROM") && fromAt < 0) fromAt = i;
                else if (depth == 0 && t[i].Is("ORDER") && t[i + 1].Is("BY")) orderAt = i;
            }
            if (orderAt < 0 || selectAt < 0 || fromAt < selectAt)
            {
                return;
            }
            int first = selectAt + 1;
            if (t[first].Is("DISTINCT") || t[first].Is("ALL"))
            {
                first++;
            }
            List<string> names = new List<string>();
            foreach (List<Token> item in SplitTop(t.GetRange(first, fromAt - first)))
            {
                Token last = item[item.Count - 1];
                names.Add(last.IsName ? last.Text : "");
            }
            List<Token> order = new List<Token>();
            foreach (List<Token> term in SplitTop(t.GetRange(orderAt + 2, t.Count - orderAt - 2)))
            {
                List<Token> expr = term.Where(x => !x.Is("ASC") && !x.Is("DESC")).ToList();
                Token name = expr[expr.Count - 1];
                int position = expr.Count == 1 || expr.Count == 3 && expr[1].Is(".") ? names.FindIndex(n => n.Equals(name.Text, StringComparison.OrdinalIgnoreCase)) : -1;
                if (order.Count > 0)
                {
                    order.Add(new Token(TokenKind.Sym, ",", false));
                }
                if (position >= 0)
                {
                    order.Add(new Token(TokenKind.Num, (position + 1).ToString(CultureInfo.InvariantCulture), true));
                    order.AddRange(term.Where(x => x.Is("ASC") || x.Is("DESC")));
                }
                else
                {
                    order.AddRange(term);
                }
            }
            t.RemoveRange(orderAt + 2, t.Count - orderAt - 2);
            t.AddRange(order);
        }

        public static List<List<Token>> SplitTop(List<Token> tokens)
        {
            List<List<Token>> parts = new List<List<Token>>();
            List<Token> current = new List<Token>();
            int depth = 0;
            foreach (Token k in tokens)
            {
                if (k.Is("(")) depth++;
                if (k.Is(")")) depth--;
                if (depth == 0 && k.Is(","))
                {
                    parts.Add(current);
                    current = new List<Token>();
                    continue;
                }
                current.Add(k);
            }
            if (current.Count > 0)
            {
                parts.Add(current);
            }
            return parts;
        }

        private static void Replace(List<Token> t, int at, int count, string sql)
        {
            bool space = t[at].Space;
            List<Token> list = Tokenize(sql);
            list[0].Space = space;
            t.RemoveRange(at, count);
            t.InsertRange(at, list);
        }

        public static int Match(List<Token> t, int open)
        {
            int depth = 0;
            for (int j = open; j < t.Count; j++)
            {
                if (t[j].Is("(")) depth++;
                else if (t[j].Is(")") && --depth == 0) return j;
            }
            return t.Count;
        }

        // CREATE TABLE column types for SQLite: text compares without case, dates with the date
        // collation, decimals keep fractions, an identity column becomes the rowid.
        public static string CreateTableToSqlite(List<Token> input)
        {
            List<Token> t = new List<Token>();
            int depth = 0;
            for (int i = 0; i < input.Count; i++)
            {
                Token k = input[i];
                if (k.Is("(")) depth++;
                if (k.Is(")")) depth--;
                if (k.IsName && k.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 2 < input.Count && input[i + 1].Is("."))
                {
                    input[i + 2].Space = k.Space;
                    i++;
                    continue;
                }
                if (k.Is("CLUSTERED") || k.Is("NONCLUSTERED"))
                {
                    continue;
                }
                if (depth == 0 && k.Is("ON") && t.Count > 0 && t[t.Count - 1].Is(")"))
                {
                    // Everything from an ON after the closing parenthesis, such as a filegroup
                    // clause, is dropped here, while SQL Server uses it to place the table.
                    break;
                }
                if (depth == 1 && k.Kind == TokenKind.Word && i > 0 && input[i - 1].IsName && (input[i - 2].Is("(") || input[i - 2].Is(",")))
                {
                    string type = k.Text.ToUpperInvariant();
                    string size = "";
                    if (i + 1 < input.Count && input[i + 1].Is("("))
                    {
                        int close = Match(input, i + 1);
                        size = Join(input.GetRange(i + 1, close - i)).Replace(" ", "");
                        i = close;
                    }
                    if (i + 1 < input.Count && input[i + 1].Is("IDENTITY"))
                    {
                        i++;
                        if (i + 1 < input.Count && input[i + 1].Is("("))
                        {
                            i = Match(input, i + 1);
                        }
                        // IDENTITY(seed, increment) is skipped: the column becomes SQLite's
                        // AUTOINCREMENT rowid, which starts at 1 and steps by 1 whatever seed and
                        // increment SQL Server would have used.
                        t.AddRange(Tokenize(" INTEGER PRIMARY KEY AUTOINCREMENT"));
                        t[t.Count - 4].Space = true;
                        while (i + 1 < input.Count && !input[i + 1].Is(",") && !input[i + 1].Is(")"))
                        {
                            i++;
                        }
                        continue;
                    }
                    string decl;
                    if (type.Contains("CHAR") || type.Contains("TEXT") || type == "SYSNAME" || type == "UNIQUEIDENTIFIER" || type == "XML")
                    {
                        decl = type + size + " COLLATE NOCASE";
                    }
                    else if (type.StartsWith("DATE") || type == "SMALLDATETIME")
                    {
                        decl = type + " COLLATE TSQLDATE";
                    }
                    else if (type == "DECIMAL" || type == "NUMERIC" || type.Contains("MONEY"))
                    {
                        // DECIMAL, NUMERIC and MONEY columns get REAL affinity, so values are
                        // stored as binary floating point rather than SQL Server's exact decimals;
                        // the precision and scale stay in the type text but bound nothing.
                        decl = type + " REAL" + size;
                    }
                    else
                    {
                        decl = type + size;
                    }
                    List<Token> list = Tokenize(decl);
                    list[0].Space = true;
                    t.AddRange(list);
                    continue;
                }
                t.Add(k);
            }
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Is("PRIMARY") && t.Any(x => x.Is("AUTOINCREMENT")) && !t[i + 2].Is("AUTOINCREMENT"))
                {
                    // A second key beside the identity column is left out.
                    int end = i + 2;
                    if (end < t.Count && t[end].Is("("))
                    {
                        end = Match(t, end) + 1;
                    }
                    t.RemoveRange(i, end - i);
                }
                else if (t[i].Is("GETDATE"))
                {
                    Replace(t, i, 3, "( datetime ( 'now' , 'localtime' ) )");
                }
            }
            return Join(t);
        }

        public static string FormatDate(DateTime d)
        {
            return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        private static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyyMMdd",
            "dd/MMM/yyyy", "d/MMM/yyyy", "dd-MMM-yyyy", "d-MMM-yyyy", "dd MMM yyyy", "d MMM yyyy", "dd/MMM/yy", "dd-MMM-yy",
            "dd/MMM/yyyy HH:mm:ss", "MMM d yyyy h:mmtt", "MMM d yyyy  h:mmtt"
        };

        // Reads a date as SQL Server takes it from text (month/day/year for numbers), or null.
        public static DateTime? ParseDate(string s)
        {
            if (s == null)
            {
                return null;
            }
            s = s.Trim();
            if (s.Length < 6 || !char.IsDigit(s[0]) && !char.IsLetter(s[0]))
            {
                return null;
            }
            DateTime d;
            if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d))
            {
                return d;
            }
            if (s.IndexOfAny(new[] { '/', '-', ':', ' ' }) > 0 && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d))
            {
                return d;
            }
            return null;
        }
    }
}
