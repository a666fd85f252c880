// Stand-in for SQL Server for this project (AlviZo SRM): the TDS server that hands each statement to PostgreSQL.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

static class Program
{
    // lower-case name -> spelling in the CREATE TABLE scripts, for result column names (PostgreSQL folds them)
    public static readonly ConcurrentDictionary<string, string> Spellings = new();
    public static readonly ConcurrentDictionary<string, bool> Schemas = new();
    public static NpgsqlDataSource Pg;
    public static string DefaultDb = "AlviZo";

    static int Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        int port = int.TryParse(Environment.GetEnvironmentVariable("SQLSERVER_PORT"), out var ep) ? ep : 1433;
        string pg = null, compat = null;
        var scripts = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i]); break;
                case "--pg": pg = args[++i]; break;
                case "--compat": compat = args[++i]; break;
                case "--db": DefaultDb = args[++i]; break;
                default: scripts.Add(args[i]); break;
            }
        }
        if (pg == null) { Console.Error.WriteLine("usage: SqlServerStandIn --pg <npgsql connection string> [--port 1433] [--compat compat.sql] [script.sql ...]"); return 2; }
        if (compat != null)
        {
            using var setup = NpgsqlDataSource.Create(pg + ";Pooling=false");
            using var c = setup.OpenConnection();
            using var cmd = new NpgsqlCommand(File.ReadAllText(compat), c);
            cmd.ExecuteNonQuery();
        }
        Pg = new NpgsqlDataSourceBuilder(pg).Build(); // built after compat.sql, so that it knows citext
        foreach (var script in scripts)
            if (!RunScript(script)) return 1;

        var listener = new TcpListener(IPAddress.Loopback, port);
        try { listener.Start(); }
        catch (SocketException e) { Console.Error.WriteLine($"cannot listen on 127.0.0.1:{port}: {e.Message}"); return 1; }
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Connection(client).Run()) { IsBackground = true }.Start();
        }
    }

    /// <summary>Runs a T-SQL script, batch by batch (split on GO lines), through the same rewriter and executor.</summary>
    static bool RunScript(string path)
    {
        string text = File.ReadAllText(path);
        var batches = Regex.Split(text, @"^\s*GO\s*(?:\d+\s*)?;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        using var session = new Session(DefaultDb);
        int line = 1;
        foreach (var batch in batches)
        {
            if (!string.IsNullOrWhiteSpace(batch))
            {
                var w = new TokenWriter();
                string err = session.ExecuteBatch(batch, null, false, w, () => false);
                if (err != null)
                {
                    Console.Error.WriteLine($"{path}: batch at line {line}: {err}");
                    return false;
                }
            }
            line += batch.Count(ch => ch == '\n') + 1;
        }
        Console.WriteLine($"ran {path}");
        return true;
    }

    public static void Log(string s)
    {
        lock (typeof(Program)) Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + s);
    }
}

/// <summary>One client connection: PRELOGIN, LOGIN7, then requests until the client goes away.</summary>
sealed class Connection
{
    readonly TcpClient client;
    readonly TdsStream io;
    readonly BlockingCollection<TdsMessage> inbox = new();
    Session session;
    int pendingAttention;

    public Connection(TcpClient c) { client = c; io = new TdsStream(c.GetStream()); }

    public void Run()
    {
        var reader = new Thread(ReadLoop) { IsBackground = true };
        reader.Start();
        try
        {
            while (true)
            {
                if (!inbox.TryTake(out var m, 50))
                {
                    if (inbox.IsCompleted) break;
                    if (Interlocked.Exchange(ref pendingAttention, 0) > 0) SendAttentionAck();
                    continue;
                }
                Handle(m);
                if (Interlocked.Exchange(ref pendingAttention, 0) > 0) SendAttentionAck();
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
        catch (Exception e) { Program.Log("connection failed: " + e); }
        finally
        {
            session?.Dispose();
            client.Close();
        }
    }

    void ReadLoop()
    {
        try
        {
            while (true)
            {
                var m = io.Read();
                if (m == null) break;
                if (m.Type == PacketType.Attention)
                {
                    Interlocked.Increment(ref pendingAttention);
                    session?.Cancel();
                    continue;
                }
                inbox.Add(m);
            }
        }
        catch { }
        inbox.CompleteAdding();
    }

    void SendAttentionAck()
    {
        var w = new TokenWriter();
        w.DoneToken(TokenWriter.Done, TokenWriter.DoneAttn, 0, 0);
        io.Write(PacketType.Reply, w.Ms.ToArray());
    }

    void Handle(TdsMessage m)
    {
        switch (m.Type)
        {
            case PacketType.PreLogin: PreLogin(); return;
            case PacketType.Login7: Login(m.Data); return;
        }
        if (session == null) { client.Close(); return; }
        if (m.ResetConnection) session.Reset(!m.ResetSkipTran);
        var w = new TokenWriter();
        var r = new PayloadReader(m.Data);
        Func<bool> cancelled = () => Volatile.Read(ref pendingAttention) > 0;
        try
        {
            switch (m.Type)
            {
                case PacketType.SqlBatch:
                    r.SkipAllHeaders();
                    session.ExecuteBatch(r.Rest(), null, false, w, cancelled);
                    break;
                case PacketType.Rpc:
                    r.SkipAllHeaders();
                    Rpc(r, w, cancelled);
                    break;
                case PacketType.TransactionManager:
                    r.SkipAllHeaders();
                    TransactionRequest(r, w);
                    break;
                default:
                    w.Message(true, 50000, 16, $"The stand-in for SQL Server does not support TDS message type 0x{m.Type:X2}.");
                    w.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0);
                    break;
            }
        }
        catch (SqlError e)
        {
            w.Message(true, e.Number, 16, e.Message);
            w.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0);
        }
        if (cancelled()) return; // the attention acknowledgement replaces the reply
        io.Write(PacketType.Reply, w.Ms.ToArray());
    }

    void PreLogin()
    {
        // VERSION 16.0.4000, ENCRYPTION = ENCRYPT_NOT_SUP (the client then talks in clear), INSTOPT, THREADID, MARS off
        var opts = new List<(byte token, byte[] data)>
        {
            (0x00, new byte[] { 16, 0, 0x0F, 0xA0, 0, 0 }),
            (0x01, new byte[] { 0x02 }),
            (0x02, new byte[] { 0x00 }),
            (0x03, new byte[] { 0, 0, 0, 0 }),
            (0x04, new byte[] { 0x00 }),
        };
        var ms = new MemoryStream();
        int offset = opts.Count * 5 + 1;
        foreach (var (token, data) in opts)
        {
            ms.WriteByte(token);
            ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
            ms.WriteByte((byte)(data.Length >> 8)); ms.WriteByte((byte)data.Length);
            offset += data.Length;
        }
        ms.WriteByte(0xFF);
        foreach (var (_, data) in opts) ms.Write(data);
        io.Write(PacketType.Reply, ms.ToArray());
    }

    void Login(byte[] d)
    {
        var r = new PayloadReader(d);
        r.Pos = 8;
        int packetSize = r.I32();
        r.Pos = 27;
        bool featureExt = (r.U8() & 0x10) != 0;
        r.Pos = 68;
        int dbOff = r.U16(), dbLen = r.U16();
        string db = r.Utf16At(dbOff, dbLen);
        if (string.IsNullOrEmpty(db)) db = Program.DefaultDb;
        try { session = new Session(db); }
        catch (Exception e)
        {
            var err = new TokenWriter();
            err.Message(true, 18456, 14, "Login failed: " + e.Message);
            err.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0);
            io.Write(PacketType.Reply, err.Ms.ToArray());
            return;
        }
        if (packetSize < 512 || packetSize > 32767) packetSize = 4096;
        var w = new TokenWriter();
        w.EnvChange(1, db, "master");
        w.Message(false, 5701, 0, $"Changed database context to '{db}'.");
        w.EnvChange(2, "us_english", "");
        w.EnvChangeBytes(7, TokenWriter.Collation, Array.Empty<byte>());
        w.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
        w.LoginAck();
        if (featureExt) w.U8(0xAE); // FEATUREEXTACK: no features acknowledged
        if (featureExt) w.U8(0xFF);
        w.DoneToken(TokenWriter.Done, 0, 0, 0);
        io.Write(PacketType.Reply, w.Ms.ToArray());
        io.PacketSize = packetSize;
    }

    void Rpc(PayloadReader r, TokenWriter w, Func<bool> cancelled)
    {
        while (r.More)
        {
            int nameLen = r.U16();
            string proc;
            if (nameLen == 0xFFFF)
            {
                int id = r.U16();
                proc = id switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", _ => "proc#" + id };
            }
            else proc = Encoding.Unicode.GetString(r.Bytes(nameLen * 2));
            r.U16(); // option flags
            var list = new List<Param>();
            while (r.More && r.Peek() != 0xFF && r.Peek() != 0x80)
            {
                string name = r.BVarChar();
                r.U8(); // status flags (output parameters are not supported)
                var p = r.ParamValue();
                p.Name = name;
                list.Add(p);
            }
            bool ok;
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && list.Count > 0)
            {
                string sql = list[0].Value as string ?? "";
                var ps = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
                var declared = list.Count > 1 ? Regex.Matches(list[1].Value as string ?? "", @"@[\w#$@]+").Select(x => x.Value).ToList() : new List<string>();
                for (int i = 2; i < list.Count; i++)
                {
                    var p = list[i];
                    if (string.IsNullOrEmpty(p.Name) && i - 2 < declared.Count) p.Name = declared[i - 2];
                    if (!string.IsNullOrEmpty(p.Name)) ps[p.Name.StartsWith("@") ? p.Name : "@" + p.Name] = p;
                }
                ok = session.ExecuteBatch(sql, ps, true, w, cancelled) == null;
            }
            else
            {
                w.Message(true, 2812, 16, $"Could not find stored procedure '{proc}'. (The stand-in for SQL Server runs only sp_executesql.)");
                ok = false;
            }
            w.ReturnStatus(ok ? 0 : -6);
            w.DoneToken(TokenWriter.DoneProc, (ok ? 0 : TokenWriter.DoneError) | (r.More ? TokenWriter.DoneMore : 0), 0, 0);
            if (r.More) r.U8(); // batch separator
        }
    }

    void TransactionRequest(PayloadReader r, TokenWriter w)
    {
        int type = r.U16();
        switch (type)
        {
            case 5: // TM_BEGIN_XACT
            {
                int iso = r.U8();
                session.Begin(iso, w);
                break;
            }
            case 7: // TM_COMMIT_XACT
            case 8: // TM_ROLLBACK_XACT
            {
                if (r.More) r.BVarChar();
                int flags = r.More ? r.U8() : 0;
                if (type == 7) session.Commit(w); else session.Rollback(w);
                if ((flags & 1) != 0) // and begin a new one
                {
                    int iso = r.More ? r.U8() : 0;
                    session.Begin(iso, w);
                }
                break;
            }
            case 9: // TM_SAVE_XACT
                throw new SqlError("The stand-in for SQL Server does not support savepoints.");
            default:
                throw new SqlError($"The stand-in for SQL Server does not support transaction-manager request {type}.");
        }
        w.DoneToken(TokenWriter.Done, 0, 0, 0);
    }
}

/// <summary>The PostgreSQL side of one connection: runs the statements of a batch and writes their results as tokens.</summary>
sealed class Session : IDisposable
{
    readonly NpgsqlConnection pg;
    readonly string db;
    bool inTx;
    long txId;
    static long txCounter;
    volatile NpgsqlCommand current;

    public Session(string database)
    {
        db = database;
        pg = Program.Pg.OpenConnection();
    }

    public void Dispose() { try { pg.Dispose(); } catch { } }

    /// <summary>Attention: cancels the running statement (from the connection's reader thread).</summary>
    public void Cancel()
    {
        if (current == null) return;
        try
        {
            using var c = Program.Pg.OpenConnection();
            using var cmd = new NpgsqlCommand("SELECT pg_cancel_backend(" + pg.ProcessID + ")", c);
            cmd.ExecuteNonQuery();
        }
        catch (Exception e) { Program.Log("cancel failed: " + e.Message); }
    }

    public void Reset(bool rollback)
    {
        if (inTx && rollback) { Pg("ROLLBACK"); inTx = false; }
    }

    void Pg(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, pg);
        cmd.ExecuteNonQuery();
    }

    static byte[] Descriptor(long id) => BitConverter.GetBytes(id);

    public void Begin(int iso, TokenWriter w)
    {
        if (inTx) throw new SqlError("The stand-in for SQL Server does not support nested transactions.");
        string level = iso switch { 3 => "REPEATABLE READ", 4 => "SERIALIZABLE", 5 => "REPEATABLE READ", _ => "READ COMMITTED" };
        Pg("BEGIN ISOLATION LEVEL " + level);
        inTx = true;
        txId = Interlocked.Increment(ref txCounter);
        w.EnvChangeBytes(8, Descriptor(txId), Array.Empty<byte>());
    }

    public void Commit(TokenWriter w)
    {
        if (!inTx) throw new SqlError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
        inTx = false;
        Pg("COMMIT");
        w.EnvChangeBytes(9, Array.Empty<byte>(), Descriptor(txId));
    }

    public void Rollback(TokenWriter w)
    {
        if (!inTx) throw new SqlError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
        inTx = false;
        Pg("ROLLBACK");
        w.EnvChangeBytes(10, Array.Empty<byte>(), Descriptor(txId));
    }

    static int CurCmd(string kind) => kind switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };

    static int ErrorNumber(string state) => state switch
    {
        "23505" => 2627, "42P01" => 208, "42703" => 207, "23502" => 515, "22001" => 8152, "23503" => 547,
        "22012" => 8134, "22P02" => 245, "22007" => 241, "22008" => 242, "42601" => 102, "42883" => 195, "57014" => 3980, _ => 50000
    };

    /// <summary>Runs one batch (SQL text, or the statement of sp_executesql with its parameters). Returns the error, or null.</summary>
    public string ExecuteBatch(string text, Dictionary<string, Param> ps, bool rpc, TokenWriter w, Func<bool> cancelled)
    {
        byte doneTok = rpc ? TokenWriter.DoneInProc : TokenWriter.Done;
        List<List<Tok>> stmts;
        try { stmts = Lexer.Split(Lexer.Lex(text)); }
        catch (SqlError e) { return Fail(w, doneTok, e.Number, e.Message); }
        if (stmts.Count == 0 && !rpc) w.DoneToken(doneTok, 0, 0, 0);
        foreach (var st in stmts)
        {
            if (cancelled()) return "cancelled";
            string err = Statement(st, ps, w, doneTok, text);
            if (err != null) return err;
        }
        if (!rpc) w.EndLastDone();
        return null;
    }

    string Fail(TokenWriter w, byte doneTok, int number, string msg)
    {
        w.Message(true, number, 16, msg);
        w.DoneToken(doneTok, TokenWriter.DoneError | TokenWriter.DoneMore, 0, 0);
        if (doneTok == TokenWriter.Done) w.EndLastDone();
        return msg;
    }

    string Statement(List<Tok> st, Dictionary<string, Param> ps, TokenWriter w, byte doneTok, string batchText)
    {
        var first = st[0];
        int more = TokenWriter.DoneMore;
        try
        {
            // transactions written as SQL text
            int k = 0;
            bool cond = false;
            if (first.Is("IF") && st.Count > 4 && st[1].T.Equals("@@TRANCOUNT", StringComparison.OrdinalIgnoreCase))
            {
                cond = true; k = 4; // IF @@TRANCOUNT > 0 COMMIT|ROLLBACK
            }
            var kw = st[k];
            if (kw.Is("BEGIN") && (st.Count == k + 1 || st[k + 1].Is("TRAN") || st[k + 1].Is("TRANSACTION")))
            {
                if (!(cond && inTx)) Begin(0, w);
                w.DoneToken(doneTok, more, 0xD4, 0);
                return null;
            }
            if (kw.Is("COMMIT") || kw.Is("ROLLBACK"))
            {
                if (!cond || inTx) { if (kw.Is("COMMIT")) Commit(w); else Rollback(w); }
                w.DoneToken(doneTok, more, 0xD5, 0);
                return null;
            }
            if (first.Is("SET") || first.Is("USE") || first.Is("PRINT"))
            {
                w.DoneToken(doneTok, more, 0, 0);
                return null;
            }

            var rw = Rewriter.Rewrite(st, ps, db);
            foreach (var schema in rw.Schemas)
                if (Program.Schemas.TryAdd(schema, true)) Pg("CREATE SCHEMA IF NOT EXISTS \"" + schema.Replace("\"", "\"\"") + "\"");
            Run(rw, w, doneTok);
            if (rw.Ddl)
                foreach (var kv in rw.Names) Program.Spellings.TryAdd(kv.Key, kv.Value);
            return null;
        }
        catch (SqlError e)
        {
            return Fail(w, doneTok, e.Number, e.Message);
        }
        catch (PostgresException e)
        {
            Program.Log($"statement failed: {e.MessageText}\n  T-SQL: {string.Join(" ", st.Select(x => x.K == TK.Str ? "'" + x.T + "'" : x.T))}");
            return Fail(w, doneTok, ErrorNumber(e.SqlState), e.MessageText);
        }
        catch (Exception e)
        {
            Program.Log("statement failed: " + e);
            return Fail(w, doneTok, 50000, e.Message);
        }
    }

    void Run(Rewritten rw, TokenWriter w, byte doneTok)
    {
        if (inTx) Pg("SAVEPOINT tds_stmt");
        try
        {
            using var cmd = new NpgsqlCommand(rw.Sql, pg) { CommandTimeout = 0 };
            current = cmd;
            using var rd = cmd.ExecuteReader();
            bool any = false;
            do
            {
                if (rd.FieldCount == 0) continue;
                any = true;
                long rows = WriteResult(rd, rw, w);
                w.DoneToken(doneTok, TokenWriter.DoneMore | TokenWriter.DoneCount, 0xC1, rows);
            } while (rd.NextResult());
            rd.Close();
            if (!any)
            {
                int n = rd.RecordsAffected;
                int cur = CurCmd(rw.Kind);
                w.DoneToken(doneTok, TokenWriter.DoneMore | (n >= 0 && cur != 0 ? TokenWriter.DoneCount : 0), cur, Math.Max(n, 0));
            }
        }
        catch
        {
            current = null;
            if (inTx) Pg("ROLLBACK TO SAVEPOINT tds_stmt");
            throw;
        }
        current = null;
        if (inTx) Pg("RELEASE SAVEPOINT tds_stmt");
    }

    static readonly Regex NumericFacets = new(@"\((\d+),(\d+)\)");

    long WriteResult(NpgsqlDataReader rd, Rewritten rw, TokenWriter w)
    {
        int n = rd.FieldCount;
        var cols = new Col[n];
        for (int i = 0; i < n; i++)
        {
            string name = rd.GetName(i);
            if (name == "?column?") name = "";
            else if (rw.Names.TryGetValue(name, out var sp) || Program.Spellings.TryGetValue(name, out sp)) name = sp;
            var c = new Col { Name = name };
            Type ft;
            try { ft = rd.GetFieldType(i); } catch { ft = typeof(string); }
            if (ft == typeof(bool)) { c.Type = 0x68; c.Len = 1; }
            else if (ft == typeof(short)) { c.Type = 0x26; c.Len = 2; }
            else if (ft == typeof(int)) { c.Type = 0x26; c.Len = 4; }
            else if (ft == typeof(long)) { c.Type = 0x26; c.Len = 8; }
            else if (ft == typeof(float)) { c.Type = 0x6D; c.Len = 4; }
            else if (ft == typeof(double)) { c.Type = 0x6D; c.Len = 8; }
            else if (ft == typeof(decimal))
            {
                c.Type = 0x6A;
                var m = NumericFacets.Match(rd.GetDataTypeName(i));
                if (m.Success) { c.Prec = byte.Parse(m.Groups[1].Value); c.Scale = byte.Parse(m.Groups[2].Value); }
                else { c.Prec = 38; c.Scale = 255; } // decided by the values below
            }
            else if (ft == typeof(DateTime) || ft == typeof(DateOnly)) { c.Type = 0x6F; c.Len = 8; }
            else if (ft == typeof(Guid)) { c.Type = 0x24; c.Len = 16; }
            else if (ft == typeof(byte[])) { c.Type = 0xA5; }
            else c.Type = 0xE7;
            cols[i] = c;
        }
        var rows = new List<object[]>();
        while (rd.Read())
        {
            var vals = new object[n];
            for (int i = 0; i < n; i++)
            {
                if (rd.IsDBNull(i)) { vals[i] = null; continue; }
                var c = cols[i];
                object v;
                if (c.Type == 0xE7)
                {
                    object raw;
                    try { raw = rd.GetValue(i); } catch { raw = rd.GetFieldValue<string>(i); }
                    v = raw switch
                    {
                        null or DBNull => null,
                        string s => s,
                        TimeSpan ts => ts.ToString("c", CultureInfo.InvariantCulture),
                        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                        _ => raw.ToString()
                    };
                    if (v is string str && str.Length > 4000) c.Max = true;
                }
                else if (c.Type == 0x6F)
                {
                    var dt = rd.GetFieldValue<DateTime>(i);
                    v = dt.Kind == DateTimeKind.Utc ? dt.ToLocalTime() : dt;
                }
                else
                {
                    v = rd.GetValue(i);
                    if (v is byte[] b && b.Length > 8000) c.Max = true;
                }
                vals[i] = v;
            }
            rows.Add(vals);
        }
        foreach (var c in cols)
        {
            if (c.Type != 0x6A || c.Scale != 255) continue;
            int scale = 0, intDigits = 1;
            for (int i = 0; i < n; i++)
                if (cols[i] == c)
                    foreach (var row in rows)
                        if (row[i] is decimal d)
                        {
                            scale = Math.Max(scale, (int)((decimal.GetBits(d)[3] >> 16) & 0xFF));
                            intDigits = Math.Max(intDigits, Math.Truncate(Math.Abs(d)).ToString(CultureInfo.InvariantCulture).Length);
                        }
            c.Scale = (byte)Math.Min(scale, 38 - Math.Min(intDigits, 38));
        }
        w.ColMetadata(cols);
        foreach (var row in rows) w.Row(cols, row);
        return rows.Count;
    }
}
