// Stand-in for Microsoft SQL Server: one client connection. Logs in, then runs each batch, RPC
// (sp_executesql), transaction request and bulk load against its own PostgreSQL connection, and
// answers with the tokens that System.Data.SqlClient reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    sealed class Param
    {
        public string Name;
        public TdsType Type;
        public object Value;
        public bool Output;
        public int Ordinal;
    }

    sealed class SqlError : Exception
    {
        public readonly int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    sealed class Session
    {
        const byte SELECT = 0xC1, INSERT = 0xC3, DELETE = 0xC4, UPDATE = 0xC5;
        readonly TcpClient client;
        readonly Stream s;
        int packetSize = 4096;
        NpgsqlConnection pg;
        string database;
        bool inTx, fmtOnly;
        long txId;
        long rowcount;
        string bulkTable;
        readonly Dictionary<string, Stack<bool>> sessionLocks = new Dictionary<string, Stack<bool>>();
        Dictionary<string, Param> vars;
        Dictionary<string, string> names;

        public Session(TcpClient client) { this.client = client; s = client.GetStream(); }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var msg = TdsPacket.Read(s, out byte type, out byte status);
                    if (msg == null) break;
                    // a pooled connection's first request: 0x08 resets the session, 0x10 resets it but keeps its transaction
                    if ((status & 0x18) != 0) ResetConnection((status & 0x08) != 0);
                    var w = new TdsWriter();
                    switch (type)
                    {
                        case TdsPacket.PreLogin: PreLogin(w); break;
                        case TdsPacket.Login7: if (!Login(msg, w)) { Send(w); return; } break;
                        case TdsPacket.SqlBatch:
                            {
                                var r = new TdsReader(msg);
                                r.SkipAllHeaders();
                                Batch(r.Unicode((msg.Length - r.Pos) / 2), null, w);
                                break;
                            }
                        case TdsPacket.Rpc: Rpc(msg, w); break;
                        case TdsPacket.TransactionManager: Transaction(msg, w); break;
                        case TdsPacket.BulkLoad: BulkLoad(msg, w); break;
                        case TdsPacket.Attention: w.Done(0xFD, 0x20, 0, 0); break;
                        default: w.Error(50000, 20, "Unsupported TDS message " + type); w.Done(0xFD, 2, 0, 0); break;
                    }
                    Send(w);
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine("session ended: " + e); }
            finally
            {
                pg?.Dispose();
                client.Dispose();
            }
        }

        void Send(TdsWriter w) => TdsPacket.Write(s, TdsPacket.Reply, w.ToArray(), packetSize);

        void ResetConnection(bool endTransaction)
        {
            if (inTx && endTransaction) { Pg("ROLLBACK"); inTx = false; }
            if (sessionLocks.Count > 0) { Pg("select pg_advisory_unlock_all()"); sessionLocks.Clear(); }
            fmtOnly = false;
        }

        void PreLogin(TdsWriter w)
        {
            // VERSION, ENCRYPTION (not supported: the login goes in clear), INSTOPT, THREADID, MARS, terminator
            byte[][] data = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                w.Byte((byte)i); w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
                w.Byte((byte)(data[i].Length >> 8)); w.Byte((byte)data[i].Length);
                offset += data[i].Length;
            }
            w.Byte(0xFF);
            foreach (var d in data) w.Bytes(d);
        }

        bool Login(byte[] msg, TdsWriter w)
        {
            var r = new TdsReader(msg, 4);
            int tdsVersion = r.Int();
            packetSize = Math.Max(512, Math.Min(32767, r.Int()));
            string Field(int at) { var f = new TdsReader(msg, at); int off = f.UShort(), len = f.UShort(); return new TdsReader(msg, off).Unicode(len); }
            string requested = Field(68);
            string dbName = string.IsNullOrEmpty(requested) ? "master" : requested;
            try
            {
                Open(dbName);
            }
            catch (Exception e)
            {
                w.Error(4060, 11, "Cannot open database \"" + dbName + "\" requested by the login. The login failed. (" + e.Message + ")");
                w.Error(18456, 14, "Login failed.");
                w.Done(0xFD, 2, 0, 0);
                return false;
            }
            var ack = new TdsWriter();
            ack.Byte(1);
            ack.Byte((byte)(tdsVersion >> 24)); ack.Byte((byte)(tdsVersion >> 16)); ack.Byte((byte)(tdsVersion >> 8)); ack.Byte((byte)tdsVersion);
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(new byte[] { 11, 0, 0x0C, 0x38 });
            w.Byte(0xAD); w.UShort((int)ack.Buf.Length); w.Bytes(ack.ToArray());
            w.EnvChangeString(1, dbName, "master");
            w.EnvChangeString(2, "us_english", "");
            w.EnvChange(7, TdsType.Collation, Array.Empty<byte>());
            w.EnvChangeString(4, packetSize.ToString(), packetSize.ToString());
            w.Done(0xFD, 0, 0, 0);
            return true;
        }

        void Open(string dbName)
        {
            database = PgDatabase(dbName);
            var conn = new NpgsqlConnection(Program.PgConnectionString(database));
            conn.Open();
            Helpers.Ensure(conn, database);
            pg?.Dispose();
            pg = conn;
        }

        public static string PgDatabase(string name) =>
            name.Equals("master", StringComparison.OrdinalIgnoreCase) ? Program.DefaultDatabase : name;

        // ---- RPC (sp_executesql) ----

        void Rpc(byte[] msg, TdsWriter w)
        {
            var r = new TdsReader(msg);
            r.SkipAllHeaders();
            while (r.More)
            {
                int nameLen = r.UShort();
                string proc = nameLen == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Unicode(nameLen);
                r.UShort();
                var ps = new List<Param>();
                while (r.More && r.Peek() != 0xFF && r.Peek() != 0x80)
                {
                    var p = new Param { Name = r.BVarChar(), Ordinal = ps.Count };
                    p.Output = (r.Byte() & 1) != 0;
                    p.Type = TdsType.Read(r);
                    p.Value = p.Type.ReadValue(r, rpc: true);
                    ps.Add(p);
                }
                if (r.More) r.Byte();
                if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    w.Error(2812, 16, "Could not find stored procedure '" + proc + "'.");
                    w.Done(0xFE, 2, 0, 0);
                    continue;
                }
                Batch((string)ps[0].Value, ps.Skip(2).ToList(), w);
            }
        }

        // ---- batches ----

        void Batch(string sql, List<Param> parameters, TdsWriter w)
        {
            bool rpc = parameters != null;
            if (Program.Trace) Console.Error.WriteLine("tsql: " + sql);
            vars = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in parameters ?? new List<Param>()) vars[p.Name.StartsWith("@") ? p.Name : "@" + p.Name] = p;
            bool failed = false;
            try
            {
                var toks = TSql.Tokenize(sql);
                names = new Dictionary<string, string>();
                foreach (var t in toks.Where(t => t.IsName)) names.TryAdd(t.Text.ToLowerInvariant(), t.Text);
                var stmts = TSql.Split(toks);
                for (int i = 0; i < stmts.Count; i++) i = RunOne(stmts, i, w, rpc);
            }
            catch (Exception e)
            {
                failed = true;
                var (number, text) = Describe(e);
                w.Error(number, 16, text);
                if (!(e is SqlError || e is PostgresException)) Console.Error.WriteLine("error in batch: " + sql + "\n" + e);
            }
            if (!rpc) { w.Done(0xFD, failed ? 2 : 0, 0, 0); return; }
            w.Byte(0x79); w.Int(failed ? -6 : 0);
            if (!failed)
                foreach (var p in parameters.Where(p => p.Output))
                {
                    w.Byte(0xAC); w.UShort(p.Ordinal + 2); w.BVarChar(p.Name); w.Byte(1); w.Int(0); w.UShort(0);
                    p.Type.WriteInfo(w);
                    p.Type.WriteValue(w, p.Value);
                }
            w.Done(0xFE, failed ? 2 : 0, 0, 0);
        }

        static (int, string) Describe(Exception e)
        {
            if (e is SqlError se) return (se.Number, se.Message);
            if (e is PostgresException pe)
            {
                int n = pe.SqlState switch
                {
                    "42P01" => 208, "42703" => 207, "42P07" => 2714, "23505" => 2627, "23503" => 547, "23502" => 515,
                    "3D000" => 911, "42P04" => 1801, "22001" => 8152, "40P01" => 1205, "55P03" => 1222, _ => 50000
                };
                return (n, pe.MessageText + (pe.Detail != null ? " " + pe.Detail : ""));
            }
            return (50000, e.Message);
        }

        static Tok First(List<Tok> st) => st.First(t => t.Kind != TokKind.Ws);
        static List<Tok> After(List<Tok> st, int words) { int i = -1; for (int k = 0; k < words; k++) i = TSql.Next(st, i); return st.Skip(i + 1).ToList(); }

        /// <summary>Runs statement i (an IF takes its branches with it); returns the last index used.</summary>
        int RunOne(List<List<Tok>> stmts, int i, TdsWriter w, bool rpc)
        {
            var st = stmts[i];
            if (First(st).Is("if"))
            {
                var a = new List<object>();
                bool cond = Convert.ToInt32(Eval("case when (" + TSql.ToPg(After(st, 1), Resolve, a, Global, false) + ") then 1 else 0 end", a)) == 1;
                int then = i + 1;
                bool hasElse = then + 1 < stmts.Count && First(stmts[then + 1]).Is("else");
                if (cond) { int last = RunOne(stmts, then, w, rpc); return hasElse ? Skip(stmts, last + 2) : last; }
                if (hasElse) { int elseBody = Skip(stmts, then) + 2; return RunOne(stmts, elseBody, w, rpc); }
                return Skip(stmts, then);
            }
            Statement(st, w, rpc);
            return i;
        }

        static int Skip(List<List<Tok>> stmts, int i)
        {
            if (!First(stmts[i]).Is("if")) return i;
            int last = Skip(stmts, i + 1);
            return last + 1 < stmts.Count && First(stmts[last + 1]).Is("else") ? Skip(stmts, last + 2) : last;
        }

        object Resolve(string name)
        {
            if (!vars.TryGetValue(name, out var p)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
            return p.Value;
        }

        string Global(string name) => name.ToLowerInvariant() switch
        {
            "@@rowcount" => rowcount.ToString(),
            "@@error" => "0",
            "@@trancount" => inTx ? "1" : "0",
            "@@identity" => "lastval()",
            "@@version" => "'Microsoft SQL Server stand-in on PostgreSQL'",
            "@@spid" => "pg_backend_pid()",
            _ => throw new SqlError(50000, name + " is not supported by the stand-in")
        };

        object Eval(string expr, List<object> a)
        {
            using var cmd = Command("select " + expr, a);
            return Guarded(() => cmd.ExecuteScalar());
        }

        void Statement(List<Tok> st, TdsWriter w, bool rpc)
        {
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            var first = First(st);
            var words = st.Where(t => t.Kind != TokKind.Ws).ToList();
            string second = words.Count > 1 ? words[1].Text.ToLowerInvariant() : "";
            switch (first.Text.ToLowerInvariant())
            {
                case "declare":
                    {
                        // declare @a int [= expr], @b nvarchar(10) ...
                        int depth = 0, k = 1;
                        while (k < words.Count)
                        {
                            var name = words[k].Text;
                            vars[name] = new Param { Name = name };
                            int end = k;
                            for (; end < words.Count; end++)
                            {
                                if (words[end].Kind == TokKind.LParen) depth++;
                                if (words[end].Kind == TokKind.RParen) depth--;
                                if (depth == 0 && words[end].Kind == TokKind.Comma) break;
                            }
                            int eq = words.FindIndex(k, end - k, t => t.Text == "=");
                            if (eq > 0)
                            {
                                var a = new List<object>();
                                var v = Eval(TSql.ToPg(words.GetRange(eq + 1, end - eq - 1), Resolve, a, Global, false), a);
                                vars[name].Value = v == DBNull.Value ? null : v;
                            }
                            k = end + 1;
                        }
                        return;
                    }
                case "set":
                    if (words.Count > 2 && words[1].Kind == TokKind.Var && words[2].Text == "=")
                    {
                        var name = words[1].Text;
                        if (!vars.TryGetValue(name, out var p)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
                        var a = new List<object>();
                        var expr = TSql.ToPg(st.Skip(st.IndexOf(words[2]) + 1).ToList(), Resolve, a, Global, false);
                        var v = Eval(expr, a);
                        p.Value = v == DBNull.Value ? null : v;
                    }
                    else if (second == "fmtonly") fmtOnly = words[2].Is("on");
                    return;
                case "exec": case "execute": Exec(words, w, done); return;
                case "print": case "use": return;
                case "begin":
                    if (second == "tran" || second == "transaction") { Pg("BEGIN"); inTx = true; w.Done(done, 1, 0, 0); }
                    return;
                case "commit": if (inTx) { Pg("COMMIT"); inTx = false; } w.Done(done, 1, 0, 0); return;
                case "rollback": if (inTx) { Pg("ROLLBACK"); inTx = false; } w.Done(done, 1, 0, 0); return;
                case "else": return;
                case "insert":
                    if (second == "bulk")
                    {
                        bulkTable = words[2].Text;
                        for (int k = 3; k + 1 < words.Count && words[k].Kind == TokKind.Dot; k += 2) bulkTable = words[k + 1].Text;
                        w.Done(done, 1, 0, 0);
                        return;
                    }
                    break;
                case "create": case "drop":
                    if (second == "database") { Database(first.Is("create"), words[2].Text); w.Done(done, 1, 0, 0); return; }
                    if (first.Is("create") && second == "table") st = TSql.ConstraintCommas(st);
                    if (first.Is("create") && second == "index" && words.Count > 4 && words[3].Is("on"))
                        st = st.Select(t => t == words[2] ? new Tok(TokKind.QId, words[4].Text + "_" + words[2].Text) : t).ToList();
                    break;
            }
            bool ddl = first.Is("create") || first.Is("alter") || first.Is("drop");
            var argList = new List<object>();
            string sql = TSql.ToPg(st, Resolve, argList, Global, ddl);
            if (Program.Trace) Console.Error.WriteLine("pg: " + sql);
            if (fmtOnly && first.Is("select")) sql = "select * from (" + sql + ") fmtonly limit 0";
            var identity = fmtOnly ? IdentityColumns(words) : new HashSet<string>();
            var cat = Helpers.Catalog(pg, database);
            using (var cmd = Command(sql, argList))
            {
                Guarded<object>(() =>
                {
                    using var reader = cmd.ExecuteReader();
                    if (reader.FieldCount > 0)
                    {
                        long n = Rows(reader, w, identity, cat);
                        rowcount = n;
                        w.Done(done, 0x11, SELECT, n);
                    }
                    else
                    {
                        rowcount = Math.Max(0, reader.RecordsAffected);
                        byte cmdId = first.Is("insert") ? INSERT : first.Is("delete") ? DELETE : first.Is("update") ? UPDATE : (byte)0;
                        w.Done(done, cmdId != 0 ? 0x11 : 0x01, cmdId, rowcount);
                    }
                    return null;
                });
            }
            if (ddl)
            {
                if (first.Is("create") && second == "table") Describe(words[2].Text, TSql.Columns(st));
                Helpers.Forget(database);
            }
        }

        /// <summary>Keeps each column's T-SQL type and spelling as a column comment, so results can give bit and
        /// tinyint back as such and names in their own case.</summary>
        void Describe(string table, List<(string name, string type)> cols)
        {
            foreach (var (name, type) in cols)
                Pg("COMMENT ON COLUMN " + TSql.Quote(table) + "." + TSql.Quote(name) + " IS '" + ("tds:" + type + ":" + name).Replace("'", "''") + "'");
        }

        HashSet<string> IdentityColumns(List<Tok> words)
        {
            var set = new HashSet<string>();
            int from = words.FindIndex(t => t.Is("from"));
            if (from < 0 || from + 1 >= words.Count) return set;
            using var cmd = Command("select attname::text from pg_attribute where attrelid = to_regclass($1) and attidentity <> ''", new List<object> { TSql.Quote(words[from + 1].Text) });
            using var r = cmd.ExecuteReader();
            while (r.Read()) set.Add(r.GetString(0));
            return set;
        }

        void Database(bool create, string name)
        {
            if (inTx) throw new SqlError(226, "CREATE/DROP DATABASE statement not allowed within multi-statement transaction.");
            string quoted = "\"" + name.Replace("\"", "\"\"") + "\"";
            Pg(create ? "CREATE DATABASE " + quoted + " TEMPLATE template1" : "DROP DATABASE " + quoted + " WITH (FORCE)");
            Helpers.Forget(name);
            if (create) using (var c = new NpgsqlConnection(Program.PgConnectionString(name))) { c.Open(); Helpers.Ensure(c, name); }
        }

        // ---- results ----

        long Rows(NpgsqlDataReader r, TdsWriter w, HashSet<string> identity, Dictionary<string, (string orig, string type)> cat)
        {
            int n = r.FieldCount;
            var types = new TdsType[n];
            w.Byte(0x81); w.UShort(n);
            for (int i = 0; i < n; i++)
            {
                string name = r.GetName(i);
                cat.TryGetValue(name, out var declared);
                types[i] = OutType(r.GetDataTypeName(i), declared.type);
                w.Int(0);
                w.UShort(identity.Contains(name) ? 0x11 : 0x09);
                types[i].WriteInfo(w);
                w.BVarChar(name == "?column?" ? "" : names.TryGetValue(name, out var orig) ? orig : declared.orig ?? name);
            }
            long count = 0;
            while (r.Read())
            {
                w.Byte(0xD1);
                for (int i = 0; i < n; i++)
                {
                    object v = r.IsDBNull(i) ? null : Value(r, i);
                    types[i].WriteValue(w, v);
                }
                count++;
            }
            return count;
        }

        static object Value(NpgsqlDataReader r, int i)
        {
            try { return r.GetValue(i); }
            catch (InvalidCastException) { return r.GetString(i); }
        }

        static TdsType OutType(string pgType, string declared)
        {
            pgType = pgType.ToLowerInvariant();
            if (pgType.StartsWith("smallint"))
                return declared == "bit" ? TdsType.Of(TdsType.BitN, 1) : declared == "tinyint" ? TdsType.Of(TdsType.IntN, 1) : TdsType.Of(TdsType.IntN, 2);
            if (pgType.StartsWith("integer")) return TdsType.Of(TdsType.IntN, 4);
            if (pgType.StartsWith("bigint")) return TdsType.Of(TdsType.IntN, 8);
            if (pgType.StartsWith("boolean")) return TdsType.Of(TdsType.BitN, 1);
            if (pgType.StartsWith("uuid")) return TdsType.Of(TdsType.Guid, 16);
            if (pgType.StartsWith("double") || pgType.StartsWith("numeric")) return TdsType.Of(TdsType.FltN, 8);
            if (pgType.StartsWith("real")) return TdsType.Of(TdsType.FltN, 4);
            if (pgType.StartsWith("timestamp") || pgType == "date") return TdsType.Of(TdsType.DateTimeN, 8);
            if (pgType.StartsWith("bytea")) return TdsType.Of(TdsType.BigVarBinary, 0xFFFF);
            return TdsType.NVarCharMax;
        }

        // ---- EXEC: the system procedures the server calls ----

        void Exec(List<Tok> words, TdsWriter w, byte done)
        {
            int i = 1;
            string ret = null;
            if (words[i].Kind == TokKind.Var && words[i + 1].Text == "=") { ret = words[i].Text; i += 2; }
            string proc = words[i].Text;
            while (i + 2 < words.Count && words[i + 1].Kind == TokKind.Dot) { i += 2; proc = words[i].Text; }
            i++;
            var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var positional = new List<object>();
            while (i < words.Count)
            {
                string pname = null;
                if (words[i].Kind == TokKind.Var && i + 1 < words.Count && words[i + 1].Text == "=") { pname = words[i].Text; i += 2; }
                object v;
                if (words[i].Kind == TokKind.Op && words[i].Text == "-") { v = -decimal.Parse(words[i + 1].Text); i++; }
                else if (words[i].Kind == TokKind.Num) v = decimal.Parse(words[i].Text);
                else if (words[i].Kind == TokKind.Var) v = Resolve(words[i].Text);
                else if (words[i].Is("null")) v = null;
                else v = words[i].Text;
                i++;
                if (pname != null) named[pname] = v; else positional.Add(v);
                if (i < words.Count && words[i].Kind == TokKind.Comma) i++;
            }
            object Arg(string name, int pos, object dflt) => named.TryGetValue(name, out var v) ? v : pos < positional.Count ? positional[pos] : dflt;
            int result;
            switch (proc.ToLowerInvariant())
            {
                case "sp_getapplock":
                    result = GetAppLock(Convert.ToString(Arg("@Resource", 0, "")), Convert.ToString(Arg("@LockMode", 1, "Exclusive")),
                        Convert.ToString(Arg("@LockOwner", 2, "Transaction")), Convert.ToInt32(Arg("@LockTimeout", 3, -1m)));
                    break;
                case "sp_releaseapplock":
                    result = ReleaseAppLock(Convert.ToString(Arg("@Resource", 0, "")), Convert.ToString(Arg("@LockOwner", 1, "Transaction")));
                    break;
                case "sp_tablecollations_100": case "sp_tablecollations_90":
                    TableCollations(Convert.ToString(Arg("@object", 0, "")), w, done);
                    result = 0;
                    break;
                default: throw new SqlError(2812, "Could not find stored procedure '" + proc + "'.");
            }
            if (ret != null) Resolve(ret);
            if (ret != null) vars[ret].Value = result;
            w.Done(done, 1, 0xE0, 0);
        }

        int GetAppLock(string resource, string mode, string owner, int timeout)
        {
            bool shared = mode.Equals("Shared", StringComparison.OrdinalIgnoreCase) || mode.Equals("IntentShared", StringComparison.OrdinalIgnoreCase);
            bool tx = owner.Equals("Transaction", StringComparison.OrdinalIgnoreCase);
            if (tx && !inTx) return -999;
            string fn = "pg_" + (timeout < 0 ? "" : "try_") + "advisory_" + (tx ? "xact_" : "") + "lock" + (shared ? "_shared" : "");
            var started = DateTime.UtcNow;
            while (true)
            {
                using var cmd = Command("select " + fn + "(hashtextextended($1, 0))", new List<object> { resource });
                var got = Guarded(() => cmd.ExecuteScalar());
                if (timeout < 0 || got is true)
                {
                    if (!tx) { if (!sessionLocks.TryGetValue(resource, out var st)) sessionLocks[resource] = st = new Stack<bool>(); st.Push(shared); }
                    return 0;
                }
                if ((DateTime.UtcNow - started).TotalMilliseconds >= timeout) return -1;
                Thread.Sleep(Math.Min(50, timeout));
            }
        }

        int ReleaseAppLock(string resource, string owner)
        {
            if (owner.Equals("Transaction", StringComparison.OrdinalIgnoreCase)) return -999;
            if (!sessionLocks.TryGetValue(resource, out var st) || st.Count == 0) return -999;
            bool shared = st.Pop();
            if (st.Count == 0) sessionLocks.Remove(resource);
            using var cmd = Command("select pg_advisory_unlock" + (shared ? "_shared" : "") + "(hashtextextended($1, 0))", new List<object> { resource });
            return Guarded(() => cmd.ExecuteScalar()) is true ? 0 : -999;
        }

        /// <summary>The third result that SqlBulkCopy asks for: one row per column with its collation.</summary>
        void TableCollations(string obj, TdsWriter w, byte done)
        {
            string table = TSql.Tokenize(obj).Last(t => t.IsName).Text;
            using var cmd = Command(@"select attnum::int as colid, attname::text as name, null::bytea as tds_collation,
                case when atttypid in ('text'::regtype, 'varchar'::regtype, 'bpchar'::regtype) then 'SQL_Latin1_General_CP1_CI_AS' end as collation_name
                from pg_attribute where attrelid = to_regclass($1) and attnum > 0 and not attisdropped order by attnum", new List<object> { TSql.Quote(table) });
            var cat = Helpers.Catalog(pg, database);
            using var r = cmd.ExecuteReader();
            long n = Rows(r, w, new HashSet<string>(), cat);
            w.Done(done, 0x11, SELECT, n);
        }

        // ---- transactions ----

        void Transaction(byte[] msg, TdsWriter w)
        {
            var r = new TdsReader(msg);
            r.SkipAllHeaders();
            int request = r.UShort();
            var id = BitConverter.GetBytes(txId);
            try
            {
                switch (request)
                {
                    case 5:
                        {
                            int iso = r.Byte();
                            string level = iso switch { 3 => "REPEATABLE READ", 4 => "SERIALIZABLE", 5 => "REPEATABLE READ", _ => "READ COMMITTED" };
                            if (inTx) throw new SqlError(50000, "A transaction is already open on this connection.");
                            Pg("BEGIN ISOLATION LEVEL " + level);
                            inTx = true;
                            w.EnvChange(8, BitConverter.GetBytes(++txId), Array.Empty<byte>());
                            break;
                        }
                    case 7:
                        if (inTx) Pg("COMMIT");
                        inTx = false;
                        w.EnvChange(9, Array.Empty<byte>(), id);
                        break;
                    case 8:
                        if (inTx) Pg("ROLLBACK");
                        inTx = false;
                        w.EnvChange(10, Array.Empty<byte>(), id);
                        break;
                    case 9: break;
                    default: throw new SqlError(50000, "Unsupported transaction request " + request);
                }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (Exception e)
            {
                var (number, text) = Describe(e);
                w.Error(number, 16, text);
                w.Done(0xFD, 2, 0, 0);
            }
        }

        // ---- bulk load (SqlBulkCopy) ----

        void BulkLoad(byte[] msg, TdsWriter w)
        {
            var r = new TdsReader(msg);
            try
            {
                if (r.Byte() != 0x81) throw new SqlError(4817, "Bulk load data must start with column metadata.");
                int n = r.UShort();
                var cols = new List<(string name, TdsType type)>();
                for (int i = 0; i < n; i++)
                {
                    r.Int(); r.UShort();
                    var t = TdsType.Read(r);
                    if (t.IsLongText) { int parts = r.Byte(); for (int k = 0; k < parts; k++) r.UsVarChar(); }
                    cols.Add((r.BVarChar(), t));
                }
                string head = "insert into " + TSql.Quote(bulkTable) + " (" + string.Join(", ", cols.Select(c => TSql.Quote(c.name))) + ") values ";
                long count = 0;
                var values = new List<object>();
                void Flush()
                {
                    if (values.Count == 0) return;
                    int rows = values.Count / n;
                    var sql = new StringBuilder(head);
                    for (int row = 0; row < rows; row++)
                        sql.Append(row == 0 ? "(" : ", (").Append(string.Join(", ", Enumerable.Range(row * n + 1, n).Select(k => "$" + k))).Append(')');
                    using var cmd = Command(sql.ToString(), values);
                    cmd.ExecuteNonQuery();
                    count += rows;
                    values.Clear();
                }
                Guarded<object>(() =>
                {
                    while (r.More && r.Byte() == 0xD1)
                    {
                        foreach (var c in cols) values.Add(c.type.ReadValue(r) ?? new TypedNull(NullType(c.type)));
                        if (values.Count + n > 30000) Flush();
                    }
                    Flush();
                    return null;
                });
                w.Done(0xFD, 0x10, INSERT, count);
            }
            catch (Exception e)
            {
                var (number, text) = Describe(e);
                w.Error(number, 16, text);
                w.Done(0xFD, 2, 0, 0);
            }
        }

        // ---- PostgreSQL ----

        NpgsqlCommand Command(string sql, List<object> a)
        {
            var cmd = new NpgsqlCommand(sql, pg) { CommandTimeout = 0 };
            foreach (var v in a) cmd.Parameters.Add(Arg(v));
            return cmd;
        }

        /// <summary>A null of a known type: in a many-row VALUES list an untyped null would be taken as text.</summary>
        sealed record TypedNull(NpgsqlDbType Type);

        static NpgsqlDbType NullType(TdsType t) => t.Id switch
        {
            TdsType.IntN or TdsType.Int1 or TdsType.Int2 or TdsType.Int4 or TdsType.Int8 => t.Length <= 2 ? NpgsqlDbType.Smallint : t.Length == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Bigint,
            TdsType.BitN or TdsType.Bit => NpgsqlDbType.Smallint,
            TdsType.Guid => NpgsqlDbType.Uuid,
            TdsType.FltN or TdsType.Flt8 or TdsType.Flt4 => NpgsqlDbType.Double,
            TdsType.DateTimeN or TdsType.DateTime or TdsType.DateTime4 or TdsType.DateTime2N or TdsType.DateN => NpgsqlDbType.Timestamp,
            TdsType.DecimalN or TdsType.NumericN or TdsType.MoneyN or TdsType.Money => NpgsqlDbType.Numeric,
            TdsType.BigVarBinary or TdsType.BigBinary or TdsType.Image => NpgsqlDbType.Bytea,
            _ => NpgsqlDbType.Text
        };

        static NpgsqlParameter Arg(object v)
        {
            switch (v)
            {
                case TypedNull n: return new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = n.Type };
                case null: case DBNull: return new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = NpgsqlDbType.Unknown };
                case string str: return new NpgsqlParameter { Value = str, NpgsqlDbType = NpgsqlDbType.Unknown };
                case bool b: return new NpgsqlParameter { Value = (short)(b ? 1 : 0), NpgsqlDbType = NpgsqlDbType.Smallint };
                case byte b: return new NpgsqlParameter { Value = (short)b, NpgsqlDbType = NpgsqlDbType.Smallint };
                case DateTime d: return new NpgsqlParameter { Value = DateTime.SpecifyKind(d, DateTimeKind.Unspecified), NpgsqlDbType = NpgsqlDbType.Timestamp };
                case DateTimeOffset o: return new NpgsqlParameter { Value = o.UtcDateTime, NpgsqlDbType = NpgsqlDbType.TimestampTz };
                default: return new NpgsqlParameter { Value = v };
            }
        }

        void Pg(string sql)
        {
            using var cmd = new NpgsqlCommand(sql, pg) { CommandTimeout = 0 };
            cmd.ExecuteNonQuery();
        }

        /// <summary>In a transaction, a failed statement is undone alone and the transaction goes on, as in SQL Server.</summary>
        T Guarded<T>(Func<T> run)
        {
            if (!inTx) return run();
            Pg("SAVEPOINT tds_statement");
            try
            {
                var res = run();
                Pg("RELEASE SAVEPOINT tds_statement");
                return res;
            }
            catch (PostgresException)
            {
                Pg("ROLLBACK TO SAVEPOINT tds_statement");
                throw;
            }
        }
    }
}
