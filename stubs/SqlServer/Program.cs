// SQL Server stand-in (not SQL Server): a small TDS server on 127.0.0.1 that speaks the part of
// the protocol System.Data.SqlClient uses and hands each statement to SQLite, one file per
// database in a data folder. Started as: dotnet SqlServer.dll [port] [data folder] [user] [password]
// or with the settings SQLSTUB_PORT, SQLSTUB_DATA, SQLSTUB_USER and SQLSTUB_PASSWORD.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Program
    {
        static string Setting(string[] args, int i, string name, string dflt)
        {
            return args.Length > i ? args[i] : Environment.GetEnvironmentVariable(name) ?? dflt;
        }

        static void Main(string[] args)
        {
            int port = int.Parse(Setting(args, 0, "SQLSTUB_PORT", "14330"));
            string data = Path.GetFullPath(Setting(args, 1, "SQLSTUB_DATA", "sqldata"));
            string user = Setting(args, 2, "SQLSTUB_USER", "sa");
            string password = Setting(args, 3, "SQLSTUB_PASSWORD", "sa");
            Directory.CreateDirectory(data);
            // Each database is one SQLite file named after it. The master file holds only the
            // sys_procedures table, none of SQL Server's system catalog.
            new Session(null, data, user, password).Create("master");
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:{0}, data in {1}", port, data);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Session s = new Session(client.GetStream(), data, user, password);
                new Thread(() => { try { s.Run(); } catch (Exception) { } finally { client.Close(); } }) { IsBackground = true }.Start();
            }
        }
    }

    class SqlError : Exception
    {
        public int Number, Class;
        public SqlError(int number, int cls, string msg) : base(msg) { Number = number; Class = cls; }
    }

    enum Kind { Int4, Int8, Bit, Float, Date, Text, Binary }

    class Session
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        readonly Stream net;
        readonly string dataDir, user, password;
        string loginDb, db;
        int packetSize = 4096;

        public Session(Stream stream, string data, string user, string password)
        {
            net = stream; dataDir = data; this.user = user; this.password = password;
        }

        public void Run()
        {
            byte[] header = new byte[8];
            while (true)
            {
                MemoryStream msg = new MemoryStream();
                byte type = 0;
                bool reset = false, last = false;
                while (!last)
                {
                    if (!ReadAll(header, 8)) return;
                    type = header[0];
                    last = (header[1] & 0x01) != 0;
                    reset |= (header[1] & 0x08) != 0;
                    byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                    if (!ReadAll(body, body.Length)) return;
                    msg.Write(body, 0, body.Length);
                }
                // A reset request only restores the login database here; SQL Server's connection
                // reset also clears session state such as temporary tables and SET options.
                if (reset) db = loginDb;
                byte[] p = msg.ToArray();
                MemoryStream outp = new MemoryStream();
                BinaryWriter w = new BinaryWriter(outp, Encoding.Unicode);
                switch (type)
                {
                    case 0x12: Prelogin(w); break;
                    case 0x10: if (!Login(p, w)) { Send(outp); return; } break;
                    case 0x01: Execute(w, Encoding.Unicode.GetString(p, (int)U32(p, 0), p.Length - (int)U32(p, 0)), new List<KeyValuePair<string, object>>(), false); break;
                    case 0x03: try { Rpc(p, w); } catch (Exception e) { Failed(w, e, true); } break;
                    // Any other packet type only gets a DONE here, and nothing is carried out; SQL
                    // Server carries out, for example, transaction manager requests, so a
                    // transaction begun from the client is not started.
                    default: Done(w, DONE, 0x20, 0, 0); break;
                }
                Send(outp);
            }
        }

        bool ReadAll(byte[] buf, int n)
        {
            for (int got = 0, r; got < n; got += r)
                if ((r = net.Read(buf, got, n - got)) <= 0) return false;
            return true;
        }

        void Send(MemoryStream outp)
        {
            byte[] all = outp.ToArray();
            int pos = 0, id = 1;
            do
            {
                int n = Math.Min(packetSize - 8, all.Length - pos);
                bool last = pos + n == all.Length;
                byte[] h = { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 };
                net.Write(h, 0, 8);
                net.Write(all, pos, n);
                pos += n;
            } while (pos < all.Length);
            net.Flush();
        }

        static ushort U16(byte[] p, int i) { return BitConverter.ToUInt16(p, i); }
        static uint U32(byte[] p, int i) { return BitConverter.ToUInt32(p, i); }

        static void BVarChar(BinaryWriter w, string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        static void UsVarChar(BinaryWriter w, string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        // A token whose body is written by fill, behind its two-byte length.
        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> fill)
        {
            MemoryStream body = new MemoryStream();
            fill(new BinaryWriter(body, Encoding.Unicode));
            w.Write(token);
            w.Write((ushort)body.Length);
            w.Write(body.ToArray());
        }

        static void Done(BinaryWriter w, byte token, ushort status, ushort curCmd, long count)
        {
            w.Write(token); w.Write(status); w.Write(curCmd); w.Write(count);
        }

        static void Error(BinaryWriter w, SqlError e)
        {
            Token(w, 0xAA, b =>
            {
                b.Write(e.Number); b.Write((byte)1); b.Write((byte)e.Class);
                // The server name is always "STANDIN", the procedure name is empty, and the line
                // number is always 1; SQL Server reports its own name and the failing line.
                UsVarChar(b, e.Message); BVarChar(b, "STANDIN"); BVarChar(b, ""); b.Write(1);
            });
        }

        static void Prelogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION (2: not supported, so nothing is encrypted), INSTOPT, MARS.
            byte[] opts = { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF };
            w.Write(opts);
            w.Write(new byte[] { 16, 0, 0, 0, 0, 0, 2, 0, 0 });
        }

        bool Login(byte[] p, BinaryWriter w)
        {
            Func<int, string> str = at => Encoding.Unicode.GetString(p, U16(p, at), U16(p, at + 2) * 2);
            byte[] pwd = new byte[U16(p, 46) * 2];
            for (int i = 0; i < pwd.Length; i++)
            {
                int b = p[U16(p, 44) + i] ^ 0xA5;
                pwd[i] = (byte)((b >> 4) | (b << 4 & 0xF0));
            }
            string login = str(40), database = str(68);
            if (database == "") database = "master";
            SqlError err = null;
            // Integrated (Windows) logins are always refused here, and only the one user and
            // password from the settings are accepted, while SQL Server can serve many logins of
            // both kinds.
            if ((p[25] & 0x80) != 0)
                err = new SqlError(18456, 14, "Login failed. Windows logins are not served by this server.");
            else if (login != user || Encoding.Unicode.GetString(pwd) != password)
                err = new SqlError(18456, 14, string.Format("Login failed for user '{0}'.", login));
            else if (FileOf(database) == null)
                err = new SqlError(4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database));
            if (err != null)
            {
                Error(w, err);
                Done(w, DONE, 0x02, 0, 0);
                return false;
            }
            packetSize = Math.Max(512, Math.Min(32767, (int)U32(p, 8)));
            loginDb = db = database;
            Token(w, 0xE3, b => { b.Write((byte)1); BVarChar(b, database); BVarChar(b, "master"); });
            Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(Collation); b.Write((byte)0); });
            Token(w, 0xAD, b =>
            {
                b.Write((byte)1); b.Write(new byte[] { 0x74, 0, 0, 4 });
                BVarChar(b, "SQL Server stand-in"); b.Write(new byte[] { 16, 0, 0, 0 });
            });
            Token(w, 0xE3, b => { b.Write((byte)4); BVarChar(b, packetSize.ToString()); BVarChar(b, "4096"); });
            Done(w, DONE, 0, 0, 0);
            return true;
        }

        void Rpc(byte[] p, BinaryWriter w)
        {
            int pos = (int)U32(p, 0);
            int nameLen = U16(p, pos); pos += 2;
            string proc;
            // Only the numbered procedure for sp_executesql is recognized. Other numbered
            // procedures become a name such as "#13" that CallProcedure cannot find, whereas SQL
            // Server runs them.
            if (nameLen == 0xFFFF) { proc = U16(p, pos) == 10 ? "sp_executesql" : "#" + U16(p, pos); pos += 2; }
            else { proc = Encoding.Unicode.GetString(p, pos, nameLen * 2); pos += nameLen * 2; }
            pos += 2;
            List<KeyValuePair<string, object>> prms = new List<KeyValuePair<string, object>>();
            while (pos < p.Length && p[pos] < 0x80)
            {
                string name = Encoding.Unicode.GetString(p, pos + 1, p[pos] * 2);
                pos += 2 + p[pos] * 2;
                prms.Add(new KeyValuePair<string, object>(name, Value(p, ref pos)));
            }
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                Execute(w, (string)prms[0].Value, prms.Skip(2).ToList(), true);
            else
                CallProcedure(w, proc.Trim('[', ']'), prms);
        }

        // One parameter value as SqlClient sends it: TYPE_INFO, then the value.
        static object Value(byte[] p, ref int pos)
        {
            byte t = p[pos++];
            if (t == 0xE7 || t == 0xA7 || t == 0xEF || t == 0xAF || t == 0xA5 || t == 0xAD)
            {
                int max = U16(p, pos);
                pos += t == 0xA5 || t == 0xAD ? 2 : 7;
                byte[] bytes = Bytes(p, ref pos, max == 0xFFFF);
                if (bytes == null || t == 0xA5 || t == 0xAD) return bytes;
                return t == 0xE7 || t == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
            }
            pos++;
            if (t == 0x6A || t == 0x6C) pos++;
            byte scale = t == 0x6A || t == 0x6C ? p[pos++] : (byte)0;
            int n = p[pos++];
            int at = pos;
            pos += n;
            if (n == 0) return null;
            switch (t)
            {
                case 0x26: return n == 1 ? p[at] : n == 2 ? BitConverter.ToInt16(p, at) : n == 4 ? BitConverter.ToInt32(p, at) : BitConverter.ToInt64(p, at);
                case 0x68: return p[at] != 0;
                case 0x6D: return n == 4 ? BitConverter.ToSingle(p, at) : BitConverter.ToDouble(p, at);
                case 0x6A:
                case 0x6C:
                    int[] parts = new int[4];
                    Buffer.BlockCopy(p, at + 1, parts, 0, Math.Min(12, n - 1));
                    // Decimal and numeric parameters arrive as double here, so digits beyond
                    // double precision are lost; SQL Server keeps them exact.
                    return (double)new decimal(parts[0], parts[1], parts[2], p[at] == 0, scale);
                case 0x6F:
                    DateTime day = new DateTime(1900, 1, 1);
                    if (n == 4) return day.AddDays(U16(p, at)).AddMinutes(U16(p, at + 2));
                    return day.AddDays(BitConverter.ToInt32(p, at)).AddMilliseconds(Math.Round(U32(p, at + 4) * 10 / 3.0));
            }
            // A parameter of any type not handled above is refused with this error, while SQL
            // Server accepts every parameter type that SqlClient sends.
            throw new SqlError(8016, 16, "The parameter type 0x" + t.ToString("X2") + " is not served by this server.");
        }

        // A variable-length value: two-byte length, or PLP chunks for the max types. Null is null.
        static byte[] Bytes(byte[] p, ref int pos, bool plp)
        {
            if (!plp)
            {
                int len = U16(p, pos); pos += 2;
                if (len == 0xFFFF) return null;
                pos += len;
                return p.Skip(pos - len).Take(len).ToArray();
            }
            ulong total = BitConverter.ToUInt64(p, pos); pos += 8;
            if (total == ulong.MaxValue) return null;
            MemoryStream m = new MemoryStream();
            for (int len; (len = (int)U32(p, pos)) > 0; pos += len) m.Write(p, pos += 4, len);
            pos += 4;
            return m.ToArray();
        }

        string FileOf(string name)
        {
            string file = Directory.GetFiles(dataDir, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
            return file;
        }

        public void Create(string name)
        {
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(dataDir, name + ".db")))
            {
                c.Open();
                new SqliteCommand("create table if not exists sys_procedures (name text primary key collate nocase, params text, body text)", c).ExecuteNonQuery();
            }
        }

        SqliteConnection Open()
        {
            SqliteConnection c = new SqliteConnection("Data Source=" + FileOf(db));
            c.Open();
            return c;
        }

        /// <summary>
        /// Only names of word characters are matched, and a collate clause is accepted but has no
        /// effect here; SQL Server applies the collation to the new database.
        /// </summary>
        static readonly Regex CreateDb = new Regex(@"^create\s+database\s+\[?(\w+)\]?(\s+collate\s+\w+)?\s*;?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// The listing offers only the name column and only the database files in the data folder;
        /// SQL Server's sys.databases also has other columns and lists tempdb, model and msdb.
        /// </summary>
        static readonly Regex ListDbs = new Regex(@"^select\s+name\s+from\s+(master\.)?sys\.databases\s*;?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// The procedure text is stored without any syntax check, and only CREATE is recognized;
        /// SQL Server compiles the body when the procedure is created.
        /// </summary>
        static readonly Regex CreateProc = new Regex(@"^create\s+proc(edure)?\s+\[?(\w+)\]?(.*?)\s+as\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex Return = new Regex(@"\breturn\s+([^;]+?)\s*;?\s*$", RegexOptions.IgnoreCase);

        // Runs a batch (or an sp_executesql text) and writes its results, counts and errors.
        void Execute(BinaryWriter w, string sql, List<KeyValuePair<string, object>> prms, bool rpc)
        {
            try
            {
                string text = sql.Trim();
                Match m;
                if ((m = CreateDb.Match(text)).Success)
                {
                    if (FileOf(m.Groups[1].Value) != null)
                        throw new SqlError(1801, 16, string.Format("Database '{0}' already exists. Choose a different database name.", m.Groups[1].Value));
                    Create(m.Groups[1].Value);
                }
                else if (ListDbs.IsMatch(text))
                {
                    List<object[]> rows = Directory.GetFiles(dataDir, "*.db").Select(f => new object[] { Path.GetFileNameWithoutExtension(f) }).ToList();
                    Result(w, new[] { "name" }, new[] { "nvarchar" }, rows, rpc ? DONEINPROC : DONE);
                }
                else if ((m = CreateProc.Match(text)).Success)
                {
                    using (SqliteConnection c = Open())
                    {
                        SqliteCommand cmd = new SqliteCommand("insert into sys_procedures (name, params, body) values (@n, @p, @b)", c);
                        cmd.Parameters.AddWithValue("@n", m.Groups[2].Value);
                        // The declaration is kept only as text. CallProcedure later takes just its
                        // @names, ignoring types, defaults and OUTPUT, and binds NULL to any
                        // parameter not sent; SQL Server uses the default or raises an error.
                        cmd.Parameters.AddWithValue("@p", m.Groups[3].Value.Trim().Trim('(', ')'));
                        cmd.Parameters.AddWithValue("@b", m.Groups[4].Value);
                        try { cmd.ExecuteNonQuery(); }
                        catch (SqliteException) { throw new SqlError(2714, 16, string.Format("There is already an object named '{0}' in the database.", m.Groups[2].Value)); }
                    }
                }
                else
                    RunSqlite(w, text, prms, rpc);
                if (rpc) { w.Write((byte)0x79); w.Write(0); }
                Done(w, rpc ? DONEPROC : DONE, 0, 0, 0);
            }
            catch (Exception e)
            {
                Failed(w, e, rpc);
            }
        }

        static void Failed(BinaryWriter w, Exception e, bool rpc)
        {
            Error(w, e as SqlError ?? new SqlError(50000, 16, e.Message));
            Done(w, rpc ? DONEPROC : DONE, 0x02, 0, 0);
        }

        // A stored procedure: its parameters bound by name (NULL for those not sent), its body run
        // as SQLite runs it, and a closing "return EXPR" given back as the return status.
        void CallProcedure(BinaryWriter w, string name, List<KeyValuePair<string, object>> prms)
        {
            try
            {
                string decl, body;
                using (SqliteConnection c = Open())
                {
                    SqliteCommand cmd = new SqliteCommand("select params, body from sys_procedures where name = @n", c);
                    cmd.Parameters.AddWithValue("@n", name);
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        if (!r.Read()) throw new SqlError(2812, 16, string.Format("Could not find stored procedure '{0}'.", name));
                        decl = r.GetString(0); body = r.GetString(1);
                    }
                }
                foreach (Match d in Regex.Matches(decl, @"@\w+"))
                    if (!prms.Any(x => x.Key.Equals(d.Value, StringComparison.OrdinalIgnoreCase)))
                        prms.Add(new KeyValuePair<string, object>(d.Value, null));
                Match ret = Return.Match(body);
                if (ret.Success) body = body.Substring(0, ret.Index);
                if (body.Trim() != "") RunSqlite(w, body, prms, true);
                int status = 0;
                if (ret.Success)
                    using (SqliteConnection c = Open())
                        status = Convert.ToInt32(Command(c, "select " + ret.Groups[1].Value, prms).ExecuteScalar());
                w.Write((byte)0x79); w.Write(status);
                Done(w, DONEPROC, 0, 0, 0);
            }
            catch (Exception e)
            {
                Failed(w, e, true);
            }
        }

        static SqliteCommand Command(SqliteConnection c, string sql, List<KeyValuePair<string, object>> prms)
        {
            SqliteCommand cmd = new SqliteCommand(sql, c);
            foreach (KeyValuePair<string, object> pr in prms)
                cmd.Parameters.AddWithValue(pr.Key, pr.Value ?? DBNull.Value);
            return cmd;
        }

        void RunSqlite(BinaryWriter w, string sql, List<KeyValuePair<string, object>> prms, bool rpc)
        {
            using (SqliteConnection c = Open())
            using (SqliteDataReader r = Command(c, sql, prms).ExecuteReader())
            {
                do
                {
                    if (r.FieldCount == 0) continue;
                    string[] names = new string[r.FieldCount], decl = new string[r.FieldCount];
                    for (int i = 0; i < names.Length; i++)
                    {
                        names[i] = r.GetName(i);
                        try { decl[i] = r.GetDataTypeName(i); } catch (Exception) { decl[i] = ""; }
                    }
                    List<object[]> rows = new List<object[]>();
                    while (r.Read())
                    {
                        object[] row = new object[names.Length];
                        r.GetValues(row);
                        rows.Add(row);
                    }
                    Result(w, names, decl, rows, rpc ? DONEINPROC : DONE);
                } while (r.NextResult());
                if (r.RecordsAffected >= 0) Done(w, rpc ? DONEINPROC : DONE, 0x11, 0, r.RecordsAffected);
            }
        }

        static Kind KindOf(string decl, IEnumerable<object> values)
        {
            string d = (decl ?? "").ToLowerInvariant();
            List<object> vals = values.Where(v => v != null && v != DBNull.Value).ToList();
            object first = vals.FirstOrDefault();
            Kind k = d.Contains("bit") ? Kind.Bit : d.Contains("bigint") ? Kind.Int8 : d.Contains("int") ? Kind.Int4
                : d.Contains("date") || d.Contains("time") ? Kind.Date
                : d.Contains("float") || d.Contains("real") || d.Contains("dec") || d.Contains("num") || d.Contains("money") ? Kind.Float
                : d.Contains("binary") || d.Contains("blob") ? Kind.Binary
                : d.Contains("char") || d.Contains("text") ? Kind.Text
                : first is long ? Kind.Int4 : first is double ? Kind.Float : first is byte[] ? Kind.Binary : Kind.Text;
            if (k == Kind.Int4 && vals.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue))) k = Kind.Int8;
            bool fits = vals.All(v => k == Kind.Float ? v is long || v is double
                : k == Kind.Date ? v is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
                : k == Kind.Binary ? v is byte[] : k == Kind.Text || v is long);
            return fits ? k : Kind.Text;
        }

        // COLMETADATA, one ROW a row, and a DONE that counts them.
        static void Result(BinaryWriter w, string[] names, string[] decl, List<object[]> rows, byte done)
        {
            Kind[] kinds = new Kind[names.Length];
            w.Write((byte)0x81); w.Write((ushort)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                // Column types are guessed from SQLite's declared type and the values, so every
                // string goes out as nvarchar(max) and every binary value as varbinary(max); SQL
                // Server sends each column's declared type.
                kinds[i] = KindOf(decl[i], rows.Select(r => r[i]));
                w.Write(0u); w.Write((ushort)1);
                switch (kinds[i])
                {
                    case Kind.Int4: w.Write(new byte[] { 0x26, 4 }); break;
                    case Kind.Int8: w.Write(new byte[] { 0x26, 8 }); break;
                    case Kind.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                    case Kind.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                    // Date columns are sent as datetime, and only when every value is a string
                    // that parses as a date; otherwise the column falls back to text.
                    case Kind.Date: w.Write(new byte[] { 0x6F, 8 }); break;
                    case Kind.Text: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
                    case Kind.Binary: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
                }
                BVarChar(w, names[i]);
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    object v = row[i] == DBNull.Value ? null : row[i];
                    if (kinds[i] == Kind.Text || kinds[i] == Kind.Binary)
                    {
                        if (v == null) { w.Write(ulong.MaxValue); continue; }
                        byte[] b = v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                        w.Write((ulong)b.Length);
                        if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                        w.Write(0);
                        continue;
                    }
                    if (v == null) { w.Write((byte)0); continue; }
                    switch (kinds[i])
                    {
                        case Kind.Int4: w.Write((byte)4); w.Write(Convert.ToInt32(v)); break;
                        case Kind.Int8: w.Write((byte)8); w.Write(Convert.ToInt64(v)); break;
                        case Kind.Bit: w.Write((byte)1); w.Write((byte)(Convert.ToInt64(v) != 0 ? 1 : 0)); break;
                        case Kind.Float: w.Write((byte)8); w.Write(Convert.ToDouble(v)); break;
                        case Kind.Date:
                            DateTime t = DateTime.Parse((string)v, CultureInfo.InvariantCulture);
                            w.Write((byte)8); w.Write((t.Date - new DateTime(1900, 1, 1)).Days);
                            w.Write((uint)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
                            break;
                    }
                }
            }
            Done(w, done, 0x11, 0xC1, rows.Count);
        }
    }
}
