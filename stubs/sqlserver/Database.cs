// The SQLite side of the SQL Server stand-in: the file, the T-SQL functions it needs, the
// catalog views (INFORMATION_SCHEMA.TABLES, sys.procedures, sys.objects) and what it knows of each table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// SQLite stands in for SQL Server here. Opening a Database registers T-SQL helper functions
    /// and a date collation on the connection. On an empty file it runs the schema script, split at
    /// GO lines, as one transaction. SchemaInfo caches each table's columns and is reloaded after
    /// every DDL statement. Refresh then rebuilds the temp catalog views and the triggers that
    /// rewrite date and bit columns through tsql_date and tsql_bit after each insert or update.
    /// </summary>
    public class ColumnInfo
    {
        public string Name;
        public string Type;
        public bool Identity;
    }

    public class SchemaInfo
    {
        public Dictionary<string, List<ColumnInfo>> Tables = new Dictionary<string, List<ColumnInfo>>(StringComparer.OrdinalIgnoreCase);
        private HashSet<string> bits = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public void Load(SqliteConnection db)
        {
            Tables.Clear();
            bits.Clear();
            List<string> names = new List<string>();
            using (SqliteCommand cmd = new SqliteCommand("SELECT name FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%'", db))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    names.Add(r.GetString(0));
                }
            }
            foreach (string name in names)
            {
                List<ColumnInfo> columns = new List<ColumnInfo>();
                using (SqliteCommand cmd = new SqliteCommand("SELECT name, type, pk FROM pragma_table_info(@t)", db))
                {
                    cmd.Parameters.AddWithValue("@t", name);
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            ColumnInfo c = new ColumnInfo();
                            c.Name = r.GetString(0);
                            c.Type = r.GetString(1).ToUpperInvariant();
                            c.Identity = c.Type == "INTEGER" && r.GetInt64(2) == 1;
                            columns.Add(c);
                            if (c.Type == "BIT")
                            {
                                bits.Add(c.Name);
                            }
                        }
                    }
                }
                Tables[name] = columns;
            }
        }

        public bool IsBitColumn(string name)
        {
            return bits.Contains(name);
        }

        public ColumnInfo Find(string table, string column)
        {
            List<ColumnInfo> columns;
            if (table == null || column == null || !Tables.TryGetValue(table, out columns))
            {
                return null;
            }
            return columns.FirstOrDefault(c => c.Name.Equals(column, StringComparison.OrdinalIgnoreCase));
        }

        // The columns a positional insert fills: all but the identity column; null when there is none.
        public List<string> InsertColumns(string table)
        {
            List<ColumnInfo> columns;
            if (!Tables.TryGetValue(table, out columns) || !columns.Any(c => c.Identity))
            {
                return null;
            }
            return columns.Where(c => !c.Identity).Select(c => c.Name).ToList();
        }
    }

    public class Database
    {
        public SqliteConnection Conn;
        public SchemaInfo Schema = new SchemaInfo();
        private Dictionary<string, long> objectIds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        public Database(string path, string schemaPath)
        {
            Conn = new SqliteConnection("Data Source=" + path);
            Conn.Open();
            Conn.CreateCollation("TSQLDATE", CompareDates);
            Conn.CreateFunction("tsql_now", () => Rewriter.FormatDate(DateTime.Now), false);
            Conn.CreateFunction("tsql_adddays", (object d, double n) => AddDays(d, n), false);
            Conn.CreateFunction("tsql_convert", (object[] a) => Convert(a), true);
            Conn.CreateFunction("tsql_date", (object d) => NormalDate(d), true);
            Conn.CreateFunction("tsql_bit", (object b) => NormalBit(b), true);
            Conn.CreateFunction("tsql_object_id", (string name) => ObjectId(name), false);
            Exec("PRAGMA journal_mode=WAL");
            bool isNew;
            using (SqliteCommand cmd = new SqliteCommand("SELECT count(*) FROM sqlite_master", Conn))
            {
                isNew = (long)cmd.ExecuteScalar() == 0;
            }
            if (isNew && schemaPath != null)
            {
                // All of the schema or none of it, so a failed start is retried on the next.
                Exec("BEGIN");
                string text = File.ReadAllText(schemaPath);
                foreach (string part in Regex.Split(text, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    foreach (List<Token> statement in Rewriter.Split(Rewriter.Tokenize(part)))
                    {
                        RunDdl(statement);
                    }
                }
                Exec("COMMIT");
            }
            Refresh();
        }

        public void RunDdl(List<Token> statement)
        {
            if (statement[0].Is("CREATE") && statement[1].Is("TABLE"))
            {
                Exec(Rewriter.CreateTableToSqlite(statement));
            }
            else
            {
                Exec(Rewriter.ToSqlite(statement, Schema));
            }
            Schema.Load(Conn);
        }

        private void Exec(string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, Conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        // Reloads the table list, the catalog views and the triggers that keep dates and bits in
        // one form ('yyyy-MM-dd HH:mm:ss' and 1/0) whatever text a client writes.
        public void Refresh()
        {
            Schema.Load(Conn);
            using (SqliteCommand cmd = new SqliteCommand("SELECT type, name FROM temp.sqlite_master WHERE type IN ('table','view','trigger')", Conn))
            {
                List<string> drops = new List<string>();
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        drops.Add("DROP " + r.GetString(0) + " IF EXISTS temp.\"" + r.GetString(1) + "\"");
                    }
                }
                foreach (string drop in drops)
                {
                    Exec(drop);
                }
            }
            objectIds.Clear();
            Exec("CREATE TEMP TABLE sys_objects (name TEXT COLLATE NOCASE, object_id INT, type TEXT, type_desc TEXT)");
            foreach (string name in Procedures.Names)
            {
                AddObject(name, "P", "SQL_STORED_PROCEDURE");
            }
            foreach (KeyValuePair<string, List<ColumnInfo>> table in Schema.Tables)
            {
                AddObject(table.Key, "U", "USER_TABLE");
            }
            Exec("CREATE TEMP VIEW sys_procedures AS SELECT name, object_id, type, type_desc FROM sys_objects WHERE type = 'P'");
            Exec("CREATE TEMP VIEW sys_tables AS SELECT name, object_id, type, type_desc FROM sys_objects WHERE type = 'U'");
            // Catalog and schema are the same fixed texts on every row, whereas SQL Server reports
            // the database's own name and each object's real schema.
            Exec("CREATE TEMP VIEW information_schema_tables AS SELECT 'FI' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, " +
                "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%'");
            Exec("CREATE TEMP VIEW information_schema_columns AS SELECT 'FI' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, " +
                "p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, lower(p.type) AS DATA_TYPE FROM main.sqlite_master m, pragma_table_info(m.name) p " +
                "WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite_%'");
            using (SqliteCommand cmd = new SqliteCommand("SELECT name FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", Conn))
            {
                List<string> tables = new List<string>();
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        tables.Add(r.GetString(0));
                    }
                }
                foreach (string table in tables)
                {
                    List<string> sets = new List<string>();
                    foreach (ColumnInfo c in Schema.Tables[table])
                    {
                        if (c.Type == "BIT")
                        {
                            sets.Add("\"" + c.Name + "\" = tsql_bit(\"" + c.Name + "\")");
                        }
                        else if (c.Type.StartsWith("DATE") || c.Type == "SMALLDATETIME")
                        {
                            sets.Add("\"" + c.Name + "\" = tsql_date(\"" + c.Name + "\")");
                        }
                    }
                    if (sets.Count == 0)
                    {
                        continue;
                    }
                    string body = " BEGIN UPDATE \"" + table + "\" SET " + string.Join(", ", sets) + " WHERE rowid = NEW.rowid; END";
                    Exec("CREATE TEMP TRIGGER \"tsql_insert_" + table + "\" AFTER INSERT ON main.\"" + table + "\"" + body);
                    Exec("CREATE TEMP TRIGGER \"tsql_update_" + table + "\" AFTER UPDATE ON main.\"" + table + "\"" + body);
                }
            }
        }

        private void AddObject(string name, string type, string desc)
        {
            // Ids are handed out from 1000 in the order Refresh adds objects and are renumbered on
            // every Refresh, unlike SQL Server, where an object keeps its id for its whole life.
            long id = 1000 + objectIds.Count;
            objectIds[name] = id;
            using (SqliteCommand cmd = new SqliteCommand("INSERT INTO sys_objects VALUES (@n, @i, @t, @d)", Conn))
            {
                cmd.Parameters.AddWithValue("@n", name);
                cmd.Parameters.AddWithValue("@i", id);
                cmd.Parameters.AddWithValue("@t", type);
                cmd.Parameters.AddWithValue("@d", desc);
                cmd.ExecuteNonQuery();
            }
        }

        private object ObjectId(string name)
        {
            if (name == null)
            {
                return null;
            }
            // Any schema prefix is dropped, so every schema finds the same object, and the
            // optional second type argument of OBJECT_ID is not accepted by this one-argument
            // function.
            string bare = BareName(name);
            long id;
            return objectIds.TryGetValue(bare, out id) ? (object)id : null;
        }

        // [dbo].[x], dbo.x and ..x all name x.
        public static string BareName(string name)
        {
            string[] parts = name.Split('.');
            return parts[parts.Length - 1].Trim().Trim('[', ']', '"');
        }

        private static int CompareDates(string a, string b)
        {
            DateTime? x = Rewriter.ParseDate(a);
            DateTime? y = Rewriter.ParseDate(b);
            if (x.HasValue && y.HasValue)
            {
                return x.Value.CompareTo(y.Value);
            }
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static object AddDays(object d, double n)
        {
            DateTime? x = d is string ? Rewriter.ParseDate((string)d) : null;
            return x.HasValue ? Rewriter.FormatDate(x.Value.AddDays(n)) : null;
        }

        private static object NormalDate(object d)
        {
            if (d is string)
            {
                DateTime? x = Rewriter.ParseDate((string)d);
                if (x.HasValue)
                {
                    return Rewriter.FormatDate(x.Value);
                }
            }
            return d is DBNull ? null : d;
        }

        private static object NormalBit(object b)
        {
            if (b is string)
            {
                string s = ((string)b).Trim();
                if (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1")
                {
                    return 1L;
                }
                if (s.Equals("false", StringComparison.OrdinalIgnoreCase) || s == "0")
                {
                    return 0L;
                }
            }
            if (b is double)
            {
                return (double)b != 0 ? 1L : 0L;
            }
            if (b is long)
            {
                return (long)b != 0 ? 1L : 0L;
            }
            return b is DBNull ? null : b;
        }

        // CONVERT(type, value[, style]) and CAST(value AS type).
        private static object Convert(object[] a)
        {
            string type = ((string)a[0]).ToUpperInvariant();
            object v = a[1] is DBNull ? null : a[1];
            long style = a.Length > 2 && a[2] is long ? (long)a[2] : -1;
            if (v == null)
            {
                return null;
            }
            string baseType = type;
            int size = -1;
            int scale = 0;
            int paren = type.IndexOf('(');
            if (paren >= 0)
            {
                baseType = type.Substring(0, paren);
                string[] args = type.Substring(paren + 1).TrimEnd(')').Split(',');
                int.TryParse(args[0], out size);
                if (args.Length > 1)
                {
                    int.TryParse(args[1], out scale);
                }
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (baseType.StartsWith("DATE") || baseType == "SMALLDATETIME")
            {
                DateTime? d = null;
                if (v is string)
                {
                    string s = ((string)v).Trim();
                    DateTime x;
                    if ((style == 103 || style == 105) && DateTime.TryParseExact(s, new[] { "dd/MM/yyyy", "dd-MM-yyyy", "d/M/yyyy", "d-M-yyyy" }, inv, DateTimeStyles.None, out x))
                    {
                        d = x;
                    }
                    else
                    {
                        d = Rewriter.ParseDate(s);
                    }
                }
                // Only text input is parsed, so a number converted to DATETIME throws here, while
                // SQL Server reads it as a count of days from 1900-01-01.
                if (!d.HasValue)
                {
                    throw new InvalidOperationException("Conversion failed when converting date and/or time from character string.");
                }
                return Rewriter.FormatDate(baseType == "DATE" ? d.Value.Date : d.Value);
            }
            if (baseType.Contains("CHAR") || baseType.Contains("TEXT"))
            {
                string s;
                if (v is string)
                {
                    s = (string)v;
                    DateTime? d = Rewriter.ParseDate(s);
                    string format = DateStyle(style);
                    if (d.HasValue && (format != null || style < 0 && Regex.IsMatch(s, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d")))
                    {
                        s = format != null ? d.Value.ToString(format, inv) : d.Value.ToString("MMM ", inv) + d.Value.Day.ToString(inv).PadLeft(2) + d.Value.ToString(" yyyy h:mmtt", inv);
                    }
                }
                else if (v is double)
                {
                    // A float becomes its full .NET text, while SQL Server's default style gives
                    // at most six significant digits.
                    s = ((double)v).ToString(inv);
                }
                else if (v is byte[])
                {
                    s = System.Text.Encoding.UTF8.GetString((byte[])v);
                }
                else
                {
                    s = System.Convert.ToString(v, inv);
                }
                if (paren < 0 && (baseType == "VARCHAR" || baseType == "NVARCHAR") && s.Length > 30)
                {
                    s = s.Substring(0, 30);
                }
                if (size > 0 && s.Length > size)
                {
                    s = s.Substring(0, size);
                }
                return s;
            }
            if (baseType.Contains("INT"))
            {
                if (v is long)
                {
                    return v;
                }
                // Text such as '1.5' is truncated to 1 here, while SQL Server fails when
                // converting such a varchar to an integer type.
                return (long)System.Convert.ToDecimal(v, inv);
            }
            if (baseType == "DECIMAL" || baseType == "NUMERIC" || baseType.Contains("MONEY"))
            {
                decimal d = System.Convert.ToDecimal(v, inv);
                if (baseType.Contains("MONEY"))
                {
                    scale = 4;
                }
                d = Math.Round(d, scale, MidpointRounding.AwayFromZero);
                // A decimal with a scale comes back as text, not as a numeric value as in SQL
                // Server.
                return scale > 0 ? d.ToString("F" + scale, inv) : (object)(long)d;
            }
            if (baseType == "FLOAT" || baseType == "REAL")
            {
                return System.Convert.ToDouble(v, inv);
            }
            if (baseType == "BIT")
            {
                return NormalBit(v);
            }
            return v;
        }

        private static string DateStyle(long style)
        {
            switch (style)
            {
                case 101: return "MM/dd/yyyy";
                case 103: return "dd/MM/yyyy";
                case 104: return "dd.MM.yyyy";
                case 105: return "dd-MM-yyyy";
                case 106: return "dd MMM yyyy";
                case 107: return "MMM dd, yyyy";
                case 108: return "HH:mm:ss";
                case 110: return "MM-dd-yyyy";
                case 111: return "yyyy/MM/dd";
                case 112: return "yyyyMMdd";
                case 120: return "yyyy-MM-dd HH:mm:ss";
                case 121: return "yyyy-MM-dd HH:mm:ss.fff";
                case 23: return "yyyy-MM-dd";
                case 126: return "yyyy-MM-ddTHH:mm:ss.fff";
                default: return null;
            }
        }
    }
}
