// One client connection of the SQL Server stand-in: PRELOGIN, LOGIN7, SQL batches, RPC calls,
// the bulk-load exchange of SqlBulkCopy and attention, each answered with TDS tokens.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one TCP client over TDS. Run reads each message and answers PRELOGIN directly. For
    /// every other request it builds a fresh TokenWriter under a lock on db, dispatches login, SQL
    /// batch, RPC, bulk-load rows or attention, and sends all tokens back as one reply. Batch
    /// statements are either handled here (SET, DECLARE, EXEC, DDL, INSERT BULK) or rewritten to
    /// SQLite and run on db.Conn, and ReadResult types the results for COLMETADATA. Each DONE waits
    /// in pending until Flush learns whether more output follows, so within one request Result,
    /// Done, Finish and Fail share that state. INSERT BULK leaves the table name in bulkTable for
    /// the BULK LOAD message that follows, and prepared handles live for the whole session.
    /// </summary>
    public class Session
    {
        private const int CmdSelect = 0xC1;
        private readonly TcpClient client;
        private readonly Database db;
        private readonly TdsStream tds;
        private bool fmtOnly;
        private string bulkTable;
        private readonly Dictionary<int, string[]> prepared = new Dictionary<int, string[]>();

        // Output of one request: result sets and DONE tokens; each DONE is held back until it is
        // known whether more follows.
        private TokenWriter w;
        private bool inRpc;
        private bool pending;
        private int pendingCmd;
        private long pendingCount;

        public Session(TcpClient client, Database db)
        {
            this.client = client;
            this.db = db;
            tds = new TdsStream(client.GetStream());
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type;
                    byte[] message = tds.ReadMessage(out type);
                    if (message == null)
                    {
                        break;
                    }
                    if (type == 0x12)
                    {
                        tds.Send(0x04, PreLogin());
                        continue;
                    }
                    w = new TokenWriter();
                    pending = false;
                    inRpc = false;
                    int packetSize = 0;
                    // Every request from every session sharing this Database runs one at a time
                    // under this lock, unlike SQL Server, which runs sessions concurrently.
                    lock (db)
                    {
                        try
                        {
                            switch (type)
                            {
                                case 0x10:
                                    packetSize = Login(message);
                                    break;
                                case 0x01:
                                    TdsReader r = new TdsReader(message, 0);
                                    r.SkipAllHeaders();
                                    string sql = Encoding.Unicode.GetString(message, r.Pos, message.Length - r.Pos);
                                    Log("batch: " + sql);
                                    Execute(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
                                    Finish();
                                    break;
                                case 0x03:
                                    Rpc(message);
                                    break;
                                case 0x07:
                                    BulkLoad(message);
                                    Finish();
                                    break;
                                case 0x06:
                                    w.Done(0xFD, 0x20, 0, -1);
                                    break;
                                default:
                                    w.Done(0xFD, 0, 0, -1);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log("error: " + ex.Message);
                            Fail(ex);
                        }
                    }
                    tds.Send(0x04, w.ToArray());
                    if (packetSize > 0)
                    {
                        tds.PacketSize = packetSize;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        public static bool Verbose;

        private static void Log(string text)
        {
            if (Verbose)
            {
                Console.WriteLine(text);
            }
        }

        private static byte[] PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS, then their data.
            byte[] options = { 0, 1, 2, 4 };
            byte[][] data = { new byte[] { 13, 0, 0x10, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            MemoryStream ms = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                ms.WriteByte(options[i]);
                ms.WriteByte((byte)(offset >> 8));
                ms.WriteByte((byte)offset);
                ms.WriteByte(0);
                ms.WriteByte((byte)data[i].Length);
                offset += data[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] d in data)
            {
                ms.Write(d, 0, d.Length);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Any login is accepted: the user name and password are never read, and the database name
        /// is taken without checking that it exists. SQL Server rejects bad credentials or an
        /// unknown database.
        /// </summary>
        private int Login(byte[] m)
        {
            int packetSize = BitConverter.ToInt32(m, 8);
            int dbOffset = BitConverter.ToUInt16(m, 68);
            int dbLength = BitConverter.ToUInt16(m, 70);
            string database = dbLength > 0 ? Encoding.Unicode.GetString(m, dbOffset, dbLength * 2) : "master";
            if (packetSize < 512 || packetSize > 32767)
            {
                packetSize = 4096;
            }
            w.EnvChange(1, database, "master");
            w.EnvChangeCollation();
            w.EnvChange(2, "us_english", "");
            w.LoginAck();
            w.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            w.Done(0xFD, 0, 0, -1);
            return packetSize;
        }

        private void Rpc(byte[] m)
        {
            TdsReader r = new TdsReader(m, 0);
            r.SkipAllHeaders();
            while (!r.AtEnd)
            {
                int nameLength = r.UShort();
                string name;
                if (nameLength == 0xFFFF)
                {
                    int id = r.UShort();
                    name = id == 10 ? "sp_executesql" : id == 11 ? "sp_prepare" : id == 12 ? "sp_execute" : id == 13 ? "sp_prepexec" : id == 15 ? "sp_unprepare" : "sp_" + id;
                }
                else
                {
                    name = r.Unicode(nameLength);
                }
                r.UShort();
                List<string> names = new List<string>();
                List<object> values = new List<object>();
                while (!r.AtEnd && r.Data[r.Pos] != 0x80 && r.Data[r.Pos] != 0xFF)
                {
                    names.Add(r.BVarChar());
                    r.Byte();
                    TypeInfo t = r.ReadTypeInfo();
                    values.Add(r.ReadValue(t));
                }
                if (!r.AtEnd)
                {
                    r.Byte();
                }
                Log("rpc " + name + ": " + string.Join(", ", values.Select(v => v == null ? "NULL" : v.ToString())));
                inRpc = true;
                pending = false;
                try
                {
                    string call = name.ToLowerInvariant();
                    int handle = -1;
                    if (call == "sp_executesql")
                    {
                        Execute((string)values[0], Declared(values.Count > 1 ? (string)values[1] : null, names, values, 2));
                    }
                    else if (call == "sp_prepare" || call == "sp_prepexec")
                    {
                        // isql prepares: the statement is kept under a handle that goes back as an output value.
                        handle = prepared.Count + 1;
                        prepared[handle] = new[] { (string)values[1], (string)values[2] };
                        if (call == "sp_prepexec")
                        {
                            Execute((string)values[2], Declared((string)values[1], names, values, 3));
                        }
                    }
                    else if (call == "sp_execute")
                    {
                        string[] p = prepared[(int)Convert.ToInt64(values[0])];
                        Execute(p[1], Declared(p[0], names, values, 1));
                    }
                    else if (call == "sp_unprepare")
                    {
                        // The handle stays in prepared, whereas SQL Server frees it on
                        // sp_unprepare.
                        Done(0, -1);
                    }
                    else
                    {
                        RunProcedure(name, values);
                    }
                    if (handle > 0)
                    {
                        Flush(true);
                        w.ReturnStatus(0);
                        w.ReturnValue(names[0], handle);
                        w.Done(0xFE, r.AtEnd ? 0 : 1, 0, -1);
                        continue;
                    }
                    // The return status is always 0, and no output parameter comes back except a
                    // prepared handle. SQL Server sends a RETURNVALUE token for each output
                    // parameter.
                    Flush(true);
                    w.ReturnStatus(0);
                    w.Done(0xFE, r.AtEnd ? 0 : 1, 0, -1);
                }
                catch (Exception ex)
                {
                    Log("error: " + ex.Message);
                    Flush(true);
                    w.Message(true, ErrorNumber(ex), ErrorText(ex));
                    w.Done(0xFE, 0x02 | (r.AtEnd ? 0 : 1), 0, -1);
                }
            }
        }

        // Parameter values by name; FreeTDS leaves the names out, they are those of the declaration list.
        private static Dictionary<string, object> Declared(string declaration, List<string> names, List<object> values, int first)
        {
            Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            List<string> declared = new List<string>();
            foreach (Token t in Rewriter.Tokenize(declaration ?? ""))
            {
                if (t.Kind == TokenKind.Word && t.Text.StartsWith("@"))
                {
                    declared.Add(t.Text);
                }
            }
            for (int i = first; i < values.Count; i++)
            {
                vars[names[i].Length > 0 ? names[i] : declared[i - first]] = values[i];
            }
            return vars;
        }

        private void Flush(bool more)
        {
            if (pending)
            {
                w.Done(inRpc ? 0xFF : 0xFD, more ? 1 : 0, pendingCmd, pendingCount);
                pending = false;
            }
        }

        private void Done(int cmd, long count)
        {
            Flush(true);
            pending = true;
            pendingCmd = cmd;
            pendingCount = count;
        }

        private void Finish()
        {
            if (pending)
            {
                Flush(false);
            }
            else
            {
                w.Done(0xFD, 0, 0, -1);
            }
        }

        private void Fail(Exception ex)
        {
            Flush(true);
            w.Message(true, ErrorNumber(ex), ErrorText(ex));
            w.Done(0xFD, 0x02, 0, -1);
        }

        // SQLite's words for a missing table or column, in SQL Server's.
        private static string ErrorText(Exception ex)
        {
            SqliteException e = ex as SqliteException;
            if (e == null)
            {
                return ex.Message;
            }
            string m = System.Text.RegularExpressions.Regex.Replace(e.Message, @"^SQLite Error \d+: '(.*)'\.$", "$1");
            if (m.StartsWith("no such table: "))
            {
                return "Invalid object name '" + m.Substring(15) + "'.";
            }
            if (m.StartsWith("no such column: "))
            {
                return "Invalid column name '" + m.Substring(16) + "'.";
            }
            return m;
        }

        private static int ErrorNumber(Exception ex)
        {
            string m = ErrorText(ex);
            if (m.StartsWith("Invalid object name"))
            {
                return 208;
            }
            if (m.StartsWith("Invalid column name"))
            {
                return 207;
            }
            if (m.StartsWith("Could not find stored procedure"))
            {
                return 2812;
            }
            if (m.StartsWith("Must declare"))
            {
                return 137;
            }
            // Any other failure gets 50000 and the SQLite or exception text, not SQL Server's own
            // error number and message.
            return 50000;
        }

        private void Result(ResultSetData rs)
        {
            Flush(true);
            w.ColMetadata(rs.Columns);
            foreach (object[] row in rs.Rows)
            {
                w.Row(rs.Columns, row);
            }
            Done(CmdSelect, rs.Rows.Count);
        }

        public void Execute(string sql, Dictionary<string, object> vars)
        {
            foreach (List<Token> statement in Rewriter.Split(Rewriter.Tokenize(sql)))
            {
                ExecuteStatement(statement, vars);
            }
        }

        private void ExecuteStatement(List<Token> s, Dictionary<string, object> vars)
        {
            Token first = s[0];
            if (first.Is("SET"))
            {
                // SET options other than a variable assignment or FMTONLY have no effect here,
                // unlike SQL Server, where for example NOCOUNT ON stops row-count messages.
                if (s.Count > 2 && s[1].Text.StartsWith("@") && s[2].Is("="))
                {
                    vars[s[1].Text] = Evaluate(s.GetRange(3, s.Count - 3), vars);
                }
                else if (s.Count > 2 && s[1].Is("FMTONLY"))
                {
                    fmtOnly = s[2].Is("ON");
                }
                return;
            }
            if (first.Is("DECLARE"))
            {
                foreach (List<Token> part in Rewriter.SplitTop(s.GetRange(1, s.Count - 1)))
                {
                    int eq = part.FindIndex(x => x.Is("="));
                    vars[part[0].Text] = eq < 0 ? null : Evaluate(part.GetRange(eq + 1, part.Count - eq - 1), vars);
                }
                return;
            }
            if (first.Is("EXEC") || first.Is("EXECUTE"))
            {
                Exec(s, vars);
                return;
            }
            // These statements only answer DONE. The database context does not change, PRINT sends
            // no message, and no transaction is begun, committed or rolled back, unlike SQL
            // Server.
            if (first.Is("USE") || first.Is("PRINT") || first.Is("BEGIN") || first.Is("COMMIT") || first.Is("ROLLBACK"))
            {
                Done(0, -1);
                return;
            }
            if (first.Is("INSERT") && s.Count > 1 && s[1].Is("BULK"))
            {
                int open = s.FindIndex(x => x.Is("("));
                bulkTable = Database.BareName(Rewriter.Join(s.GetRange(2, (open < 0 ? s.Count : open) - 2)).Replace(" ", ""));
                Done(0, -1);
                return;
            }
            if (first.Is("CREATE") || first.Is("DROP") || first.Is("ALTER"))
            {
                db.RunDdl(s);
                db.Refresh();
                Done(0, -1);
                return;
            }
            string sql = Rewriter.ToSqlite(s, db.Schema);
            Log("  sqlite: " + sql);
            using (SqliteCommand cmd = new SqliteCommand(sql, db.Conn))
            {
                Bind(cmd, s, vars);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount > 0)
                    {
                        Result(ReadResult(reader, fmtOnly));
                    }
                    else
                    {
                        int code = first.Is("INSERT") ? 0xC3 : first.Is("UPDATE") ? 0xC5 : first.Is("DELETE") ? 0xC4 : 0;
                        Done(code, reader.RecordsAffected);
                    }
                }
            }
        }

        private object Evaluate(List<Token> expression, Dictionary<string, object> vars)
        {
            List<Token> select = Rewriter.Tokenize("SELECT");
            select.AddRange(expression);
            using (SqliteCommand cmd = new SqliteCommand(Rewriter.ToSqlite(select, db.Schema), db.Conn))
            {
                Bind(cmd, select, vars);
                object v = cmd.ExecuteScalar();
                return v is DBNull ? null : v;
            }
        }

        private static void Bind(SqliteCommand cmd, List<Token> s, Dictionary<string, object> vars)
        {
            foreach (Token t in s)
            {
                if (t.Kind == TokenKind.Word && t.Text.StartsWith("@") && !t.Text.StartsWith("@@") && !cmd.Parameters.Contains(t.Text))
                {
                    object v;
                    if (!vars.TryGetValue(t.Text, out v))
                    {
                        throw new InvalidOperationException("Must declare the scalar variable \"" + t.Text + "\".");
                    }
                    cmd.Parameters.AddWithValue(t.Text, ToDb(v));
                }
            }
        }

        public static object ToDb(object v)
        {
            if (v == null)
            {
                return DBNull.Value;
            }
            if (v is DateTime)
            {
                return Rewriter.FormatDate((DateTime)v);
            }
            if (v is bool)
            {
                return (bool)v ? 1L : 0L;
            }
            if (v is decimal)
            {
                return (double)(decimal)v;
            }
            return v;
        }

        // EXEC name args: a procedure of Procedures, or the catalog call of SqlBulkCopy.
        private void Exec(List<Token> s, Dictionary<string, object> vars)
        {
            int i = 1;
            if (i + 1 < s.Count && s[i].Text.StartsWith("@") && s[i + 1].Is("="))
            {
                i += 2;
            }
            StringBuilder name = new StringBuilder();
            while (i < s.Count && (s[i].IsName || s[i].Is(".")) && (name.Length == 0 || s[i].Is(".") || s[i - 1].Is(".")))
            {
                name.Append(s[i].Is(".") ? "." : s[i].Text);
                i++;
            }
            List<object> args = new List<object>();
            foreach (List<Token> part in Rewriter.SplitTop(s.GetRange(i, s.Count - i)))
            {
                List<Token> p = part.Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList();
                if (p.Count > 2 && p[0].Text.StartsWith("@") && p[1].Is("="))
                {
                    p = p.GetRange(2, p.Count - 2);
                }
                if (p.Count == 1 && p[0].Kind == TokenKind.Str)
                {
                    args.Add(p[0].Text);
                }
                else if (p.Count == 1 && p[0].Is("NULL"))
                {
                    args.Add(null);
                }
                else if (p.Count == 1 && p[0].Kind == TokenKind.Word && p[0].Text.StartsWith("@"))
                {
                    object v;
                    vars.TryGetValue(p[0].Text, out v);
                    args.Add(v);
                }
                else
                {
                    args.Add(Evaluate(p, vars));
                }
            }
            RunProcedure(Database.BareName(name.ToString()), args);
        }

        private void RunProcedure(string name, List<object> args)
        {
            if (name.StartsWith("sp_tablecollations", StringComparison.OrdinalIgnoreCase))
            {
                TableCollations(Database.BareName((string)args[0]));
                return;
            }
            List<object> values = args.Select(a => a is decimal ? (object)(double)(decimal)a : a is int ? (object)(long)(int)a : a).ToList();
            SqliteCommand cmd = Procedures.Run(db.Conn, name, values);
            if (cmd == null)
            {
                Done(0, -1);
                return;
            }
            using (cmd)
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                Result(ReadResult(reader, false));
            }
        }

        private void TableCollations(string table)
        {
            ResultSetData rs = new ResultSetData();
            rs.Columns.Add(new ResultColumn { Name = "colid", Kind = 'i' });
            rs.Columns.Add(new ResultColumn { Name = "name", Kind = 's', Length = 128 });
            // tds_collation_100 is always null, and every text column reports the same collation
            // whatever was declared. SQL Server reports each column's own collation.
            rs.Columns.Add(new ResultColumn { Name = "tds_collation_100", Kind = 's', Length = 128 });
            rs.Columns.Add(new ResultColumn { Name = "collation_name", Kind = 's', Length = 128 });
            List<ColumnInfo> columns;
            if (db.Schema.Tables.TryGetValue(table, out columns))
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    bool text = columns[i].Type.Contains("CHAR") || columns[i].Type.Contains("TEXT");
                    rs.Rows.Add(new object[] { i + 1, columns[i].Name, null, text ? "SQL_Latin1_General_CP1_CI_AS" : null });
                }
            }
            Result(rs);
        }

        // The rows of a BULK LOAD message (COLMETADATA then ROW/NBCROW tokens) go into the table
        // named by the preceding INSERT BULK.
        private void BulkLoad(byte[] m)
        {
            TdsReader r = new TdsReader(m, 0);
            List<TypeInfo> types = new List<TypeInfo>();
            List<string> names = new List<string>();
            List<object[]> rows = new List<object[]>();
            while (!r.AtEnd)
            {
                byte token = r.Byte();
                if (token == 0x81)
                {
                    int count = r.UShort();
                    for (int i = 0; i < count; i++)
                    {
                        r.Int();
                        r.UShort();
                        TypeInfo t = r.ReadTypeInfo();
                        if (t.Type == 0x22 || t.Type == 0x23 || t.Type == 0x63)
                        {
                            int parts = r.Byte();
                            for (int p = 0; p < parts; p++)
                            {
                                r.Unicode(r.UShort());
                            }
                        }
                        types.Add(t);
                        names.Add(r.BVarChar());
                    }
                }
                else if (token == 0xD1 || token == 0xD2)
                {
                    byte[] nulls = token == 0xD2 ? r.Bytes((types.Count + 7) / 8) : null;
                    object[] row = new object[types.Count];
                    for (int i = 0; i < types.Count; i++)
                    {
                        if (nulls != null && (nulls[i / 8] & (1 << (i % 8))) != 0)
                        {
                            continue;
                        }
                        if (types[i].Type == 0x22 || types[i].Type == 0x23 || types[i].Type == 0x63)
                        {
                            int pointer = r.Byte();
                            if (pointer == 0)
                            {
                                continue;
                            }
                            r.Bytes(pointer + 8);
                        }
                        row[i] = r.ReadValue(types[i]);
                    }
                    rows.Add(row);
                }
                else
                {
                    break;
                }
            }
            string sql = "INSERT INTO \"" + bulkTable + "\" (" + string.Join(", ", names.Select(n => "\"" + n + "\"")) + ") VALUES (" +
                string.Join(", ", names.Select((n, i) => "@p" + i)) + ")";
            Log("bulk: " + rows.Count + " rows: " + sql);
            using (SqliteTransaction tx = db.Conn.BeginTransaction())
            {
                foreach (object[] row in rows)
                {
                    using (SqliteCommand cmd = new SqliteCommand(sql, db.Conn, tx))
                    {
                        for (int i = 0; i < row.Length; i++)
                        {
                            cmd.Parameters.AddWithValue("@p" + i, ToDb(row[i]));
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
                tx.Commit();
            }
            Done(0xC3, rows.Count);
        }

        // Reads a SQLite result and types its columns for COLMETADATA: from the table column it
        // comes from when there is one, else from the values.
        private ResultSetData ReadResult(SqliteDataReader reader, bool metadataOnly)
        {
            ResultSetData rs = new ResultSetData();
            int n = reader.FieldCount;
            string[] declared = new string[n];
            bool[] identity = new bool[n];
            DataTable schema = null;
            try
            {
                schema = reader.GetSchemaTable();
            }
            catch (Exception)
            {
            }
            for (int i = 0; i < n; i++)
            {
                if (schema != null)
                {
                    DataRow row = schema.Rows[i];
                    ColumnInfo c = db.Schema.Find(row["BaseTableName"] as string, row["BaseColumnName"] as string);
                    if (c != null)
                    {
                        declared[i] = c.Type;
                        identity[i] = c.Identity;
                    }
                }
            }
            List<object[]> raw = new List<object[]>();
            while (!metadataOnly && reader.Read())
            {
                object[] values = new object[n];
                for (int i = 0; i < n; i++)
                {
                    object v = reader.GetValue(i);
                    values[i] = v is DBNull ? null : v;
                }
                raw.Add(values);
            }
            for (int i = 0; i < n; i++)
            {
                ResultColumn c = new ResultColumn();
                c.Name = reader.GetName(i);
                // Names that are not plain identifiers, such as aliases containing spaces, go out
                // empty, whereas SQL Server sends them as written.
                if (!System.Text.RegularExpressions.Regex.IsMatch(c.Name, @"^[A-Za-z_@#][\w@#$]*$"))
                {
                    c.Name = "";
                }
                c.Identity = identity[i];
                SetKind(c, declared[i], raw, i);
                object[] converted = new object[raw.Count];
                bool ok = true;
                for (int j = 0; j < raw.Count && ok; j++)
                {
                    ok = TryConvert(raw[j][i], c.Kind, out converted[j]);
                }
                if (!ok)
                {
                    c.Kind = 's';
                    for (int j = 0; j < raw.Count; j++)
                    {
                        TryConvert(raw[j][i], 's', out converted[j]);
                    }
                }
                if (c.Kind == 's' && converted.Any(v => v != null && ((string)v).Length > 4000))
                {
                    c.Length = -1;
                }
                for (int j = 0; j < raw.Count; j++)
                {
                    raw[j][i] = converted[j];
                }
                rs.Columns.Add(c);
            }
            rs.Rows = raw;
            return rs;
        }

        private static void SetKind(ResultColumn c, string declared, List<object[]> rows, int i)
        {
            if (declared != null)
            {
                string type = declared;
                string size = "";
                int paren = type.IndexOf('(');
                if (paren >= 0)
                {
                    size = type.Substring(paren + 1).TrimEnd(')');
                    type = type.Substring(0, paren);
                }
                type = type.Replace(" REAL", "").Trim();
                string[] sizes = size.Split(',');
                c.Kind = type == "BIT" ? 'b' : type == "BIGINT" ? 'l' : type.Contains("INT") ? 'i' : type == "FLOAT" || type == "REAL" || type == "DOUBLE" ? 'f' :
                    type.StartsWith("DATE") || type == "SMALLDATETIME" ? 't' : '\0';
                if (c.Kind != '\0')
                {
                    return;
                }
                if (type == "DECIMAL" || type == "NUMERIC" || type.Contains("MONEY"))
                {
                    c.Kind = 'd';
                    byte p;
                    byte s;
                    c.Precision = byte.TryParse(sizes[0], out p) ? p : (byte)(type.Contains("MONEY") ? 19 : 18);
                    c.Scale = sizes.Length > 1 && byte.TryParse(sizes[1], out s) ? s : (byte)(type.Contains("MONEY") ? 4 : 0);
                    return;
                }
                if (type.Contains("CHAR") || type.Contains("TEXT"))
                {
                    c.Kind = 's';
                    int length;
                    c.Length = int.TryParse(sizes[0], out length) ? length : size.Equals("MAX", StringComparison.OrdinalIgnoreCase) || type.Contains("TEXT") ? -1 : 4000;
                    return;
                }
            }
            bool anyText = false;
            bool anyReal = false;
            bool anyLong = false;
            bool big = false;
            foreach (object[] row in rows)
            {
                object v = row[i];
                if (v is string || v is byte[]) anyText = true;
                else if (v is double) anyReal = true;
                else if (v is long)
                {
                    anyLong = true;
                    big |= (long)v > int.MaxValue || (long)v < int.MinValue;
                }
            }
            c.Kind = anyText || !anyReal && !anyLong ? 's' : anyReal ? 'f' : big ? 'l' : 'i';
            // Text in the stand-in's own date form (MAX of a date column, GETDATE()) is a date.
            if (anyText && rows.All(r => r[i] == null || r[i] is string && System.Text.RegularExpressions.Regex.IsMatch((string)r[i], @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d{3})?$")))
            {
                c.Kind = 't';
            }
        }

        private static bool TryConvert(object v, char kind, out object result)
        {
            result = null;
            if (v == null)
            {
                return true;
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            string text = v as string;
            try
            {
                switch (kind)
                {
                    case 'b':
                        if (text != null)
                        {
                            string t = text.Trim();
                            if (t.Equals("true", StringComparison.OrdinalIgnoreCase) || t.Equals("false", StringComparison.OrdinalIgnoreCase))
                            {
                                result = t.Equals("true", StringComparison.OrdinalIgnoreCase);
                                return true;
                            }
                        }
                        result = Convert.ToDouble(v, inv) != 0;
                        return true;
                    case 'i':
                        result = v is double ? (int)(double)v : Convert.ToInt32(v, inv);
                        return true;
                    case 'l':
                        result = v is double ? (long)(double)v : Convert.ToInt64(v, inv);
                        return true;
                    case 'f':
                        result = Convert.ToDouble(v, inv);
                        return true;
                    case 'd':
                        result = Convert.ToDecimal(v, inv);
                        return true;
                    case 't':
                        DateTime? d = text != null ? Rewriter.ParseDate(text) : null;
                        result = d.HasValue ? (object)d.Value : null;
                        return d.HasValue && d.Value.Year >= 1753;
                    default:
                        if (v is double)
                        {
                            result = ((double)v).ToString(inv);
                        }
                        else if (v is byte[])
                        {
                            result = Encoding.UTF8.GetString((byte[])v);
                        }
                        else
                        {
                            result = Convert.ToString(v, inv);
                        }
                        return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class ResultSetData
    {
        public List<ResultColumn> Columns = new List<ResultColumn>();
        public List<object[]> Rows = new List<object[]>();
    }
}
