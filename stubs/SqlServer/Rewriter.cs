// Stand-in for SQL Server for this project (AlviZo SRM): splits T-SQL batches and rewrites each statement into PostgreSQL.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

enum TK { Word, QIdent, Str, Num, Var, Punct }

sealed class Tok
{
    public TK K;
    public string T;   // the text (for QIdent and Str: the inside, unescaped for QIdent, raw for Str)
    public bool Space; // whitespace or a comment came before it
    public Tok(TK k, string t, bool space) { K = k; T = t; Space = space; }
    public bool Is(string w) => (K == TK.Word) && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
    public bool P(string p) => K == TK.Punct && T == p;
    public bool IsIdent => K == TK.Word || K == TK.QIdent;
    public override string ToString() => T;
}

sealed class SqlError : Exception
{
    public int Number;
    public SqlError(string msg, int number = 50000) : base(msg) { Number = number; }
}

/// <summary>One T-SQL parameter value (from sp_executesql), written into the statement as a PostgreSQL literal.</summary>
sealed class Param
{
    public string Name;
    public object Value; // null, string, long, decimal, double, bool, DateTime, DateTimeOffset, TimeSpan, Guid, byte[]
    public bool Real;    // float/real: keep as floating point

    public string Literal()
    {
        switch (Value)
        {
            case null: return "NULL";
            case string s: return "'" + s.Replace("\0", "").Replace("'", "''") + "'";
            case long l: return l < 0 ? "(" + l.ToString(CultureInfo.InvariantCulture) + ")" : l.ToString(CultureInfo.InvariantCulture);
            case decimal d: return "(" + d.ToString(CultureInfo.InvariantCulture) + "::numeric)"; // 13m / 100 is 0.13, not integer division
            case double f: return "'" + f.ToString("R", CultureInfo.InvariantCulture) + "'::" + (Real ? "real" : "float8");
            case bool b: return b ? "true" : "false";
            case DateTime dt: return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'::timestamp";
            case DateTimeOffset dto: return "'" + dto.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", CultureInfo.InvariantCulture) + "'::timestamptz";
            case TimeSpan ts: return "'" + ts.ToString("c", CultureInfo.InvariantCulture) + "'::time";
            case Guid g: return "'" + g.ToString() + "'";
            case byte[] bytes: return "'\\x" + Convert.ToHexString(bytes) + "'::bytea";
            default: return "'" + Convert.ToString(Value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }
    }
}

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        bool space = false;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { space = true; i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-')
            {
                while (i < n && s[i] != '\n') i++;
                space = true; continue;
            }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                while (i < n)
                {
                    if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                    else i++;
                }
                space = true; continue;
            }
            int start = i;
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new SqlError("Unclosed quotation mark after the character string '" + sb + "'.", 105);
                    if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append("''"); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok(TK.Str, sb.ToString(), space));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new SqlError("Unclosed quotation mark before the character string '" + sb + "'.", 105);
                    if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok(TK.QIdent, sb.ToString(), space));
            }
            else if (c == '@')
            {
                i++;
                if (i < n && s[i] == '@') i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
                r.Add(new Tok(TK.Var, s.Substring(start, i - start), space));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < n && Uri.IsHexDigit(s[i])) i++;
                }
                else
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '+' || s[i + 1] == '-') && i + 2 < n && char.IsDigit(s[i + 2]))))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(s[i])) i++;
                    }
                }
                r.Add(new Tok(TK.Num, s.Substring(start, i - start), space));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
                r.Add(new Tok(TK.Word, s.Substring(start, i - start), space));
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "::" || two == "||" || two == "!<" || two == "!>")
                {
                    r.Add(new Tok(TK.Punct, two, space)); i += 2;
                }
                else { r.Add(new Tok(TK.Punct, c.ToString(), space)); i++; }
            }
            space = false;
        }
        return r;
    }

    static readonly HashSet<string> StatementStarts = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "TRUNCATE", "DECLARE", "SET",
        "IF", "BEGIN", "COMMIT", "ROLLBACK", "EXEC", "EXECUTE", "PRINT", "USE", "WITH", "SAVE", "GRANT", "MERGE"
    };

    /// <summary>Splits a batch into statements: on ';' and where a new statement starts without one.</summary>
    public static List<List<Tok>> Split(List<Tok> toks)
    {
        var res = new List<List<Tok>>();
        var cur = new List<Tok>();
        int depth = 0;
        bool ifPending = false, withPending = false, hasValues = false;
        void Flush() { if (cur.Count > 0) res.Add(cur); cur = new List<Tok>(); ifPending = withPending = hasValues = false; }
        for (int i = 0; i < toks.Count; i++)
        {
            var t = toks[i];
            if (t.P("(")) depth++;
            else if (t.P(")")) depth--;
            if (depth == 0 && t.P(";")) { Flush(); continue; }
            if (depth == 0 && t.K == TK.Word && cur.Count > 0 && StatementStarts.Contains(t.T) && NewStatement(cur, t, i + 1 < toks.Count ? toks[i + 1] : null, ifPending, withPending, hasValues))
                Flush();
            if (depth == 0 && t.K == TK.Word)
            {
                if (cur.Count == 0) { ifPending = t.Is("IF"); withPending = t.Is("WITH"); }
                else if (ifPending && StatementStarts.Contains(t.T)) ifPending = false;
                else if (withPending && (t.Is("SELECT") || t.Is("INSERT") || t.Is("UPDATE") || t.Is("DELETE"))) withPending = false;
                if (t.Is("VALUES")) hasValues = true;
            }
            cur.Add(t);
        }
        Flush();
        return res;
    }

    static bool NewStatement(List<Tok> cur, Tok t, Tok next, bool ifPending, bool withPending, bool hasValues)
    {
        var first = cur[0];
        var prev = cur[cur.Count - 1];
        if (ifPending || withPending) return false;
        if (first.Is("BEGIN") && cur.Count == 1) return false;            // BEGIN TRAN
        if (prev.Is("ON") || prev.Is("FOR") || prev.Is("OPTION")) return false; // ON DELETE, FOR UPDATE
        string u = t.T.ToUpperInvariant();
        switch (u)
        {
            case "SELECT":
                if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS")) return false;
                if (first.Is("INSERT") && !hasValues) return false;
                return true;
            case "SET":
                return !first.Is("UPDATE");
            case "DROP":
            case "ALTER":
                if (first.Is("ALTER") && !(next != null && next.Is("TABLE") && t.Is("ALTER"))) return false;
                return true;
            case "WITH":
                return false; // table hints, WITH TIES, index options
            case "EXEC":
            case "EXECUTE":
                return !(first.Is("INSERT") && !hasValues);
            default:
                return true;
        }
    }
}

/// <summary>The outcome of rewriting one statement.</summary>
sealed class Rewritten
{
    public string Sql;
    public string Kind;                        // SELECT, INSERT, UPDATE, DELETE or OTHER (for DONE's command code)
    public bool Ddl;                           // CREATE/ALTER TABLE: its spellings are remembered for good
    public HashSet<string> Schemas = new();    // other databases named (db.dbo.X), created on demand
    public Dictionary<string, string> Names = new(); // lower-case name -> spelling written in the statement
}

/// <summary>
/// Rewrites one T-SQL statement (a list of tokens) into PostgreSQL, token by token. It writes identifiers
/// unquoted, so PostgreSQL folds them as SQL Server ignores their case; [x] and "x" become "x" in lower case.
/// </summary>
sealed class Rewriter
{
    readonly List<Tok> t;
    readonly Dictionary<string, Param> ps;
    readonly string currentDb;
    readonly Rewritten res = new();
    bool ddl, createTable;

    Rewriter(List<Tok> toks, Dictionary<string, Param> ps, string currentDb)
    {
        t = toks; this.ps = ps; this.currentDb = (currentDb ?? "").ToLowerInvariant();
    }

    public static Rewritten Rewrite(List<Tok> toks, Dictionary<string, Param> ps, string currentDb)
    {
        // a.Musername AS 'MUSER': a column alias written as a string is a quoted name.
        for (int i = 1; i < toks.Count; i++)
            if (toks[i].K == TK.Str && toks[i - 1].Is("AS")) toks[i] = new Tok(TK.QIdent, toks[i].T, toks[i].Space);
        var r = new Rewriter(toks, ps, currentDb);
        var first = toks[0];
        r.ddl = (first.Is("CREATE") || first.Is("ALTER")) && toks.Count > 1 && toks[1].Is("TABLE");
        r.createTable = r.ddl && first.Is("CREATE");
        r.res.Ddl = r.ddl;
        r.res.Kind = first.Is("SELECT") || first.Is("WITH") ? "SELECT" : first.Is("INSERT") ? "INSERT" : first.Is("UPDATE") ? "UPDATE" : first.Is("DELETE") ? "DELETE" : "OTHER";
        r.CollectNames();
        var sb = new StringBuilder();
        r.Emit(0, toks.Count, sb);
        r.res.Sql = sb.ToString();
        return r.res;
    }

    void CollectNames()
    {
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            if (!k.IsIdent || (k.K == TK.Word && k.T.StartsWith("#"))) continue;
            string low = k.T.ToLowerInvariant();
            bool alias = i > 0 && t[i - 1].Is("AS");
            if (alias || !res.Names.ContainsKey(low)) res.Names[low] = k.T;
        }
    }

    int Close(int open, int to)
    {
        int depth = 0;
        for (int i = open; i < to; i++)
        {
            if (t[i].P("(")) depth++;
            else if (t[i].P(")")) { depth--; if (depth == 0) return i; }
        }
        throw new SqlError("Incorrect syntax: missing ')'.", 102);
    }

    List<(int from, int to)> Args(int open, int close)
    {
        var r = new List<(int, int)>();
        int depth = 0, s = open + 1;
        for (int i = open + 1; i < close; i++)
        {
            if (t[i].P("(")) depth++;
            else if (t[i].P(")")) depth--;
            else if (depth == 0 && t[i].P(",")) { r.Add((s, i)); s = i + 1; }
        }
        r.Add((s, close));
        return r;
    }

    bool At(int i, int to, string p) => i < to && t[i].P(p);
    bool AtWord(int i, int to, string w) => i < to && t[i].Is(w);

    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
    { "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "READCOMMITTED", "REPEATABLEREAD", "SERIALIZABLE", "NOWAIT", "INDEX", "FORCESEEK" };

    static readonly Dictionary<string, string> Units = new(StringComparer.OrdinalIgnoreCase)
    {
        ["year"] = "year", ["yy"] = "year", ["yyyy"] = "year", ["quarter"] = "quarter", ["qq"] = "quarter", ["q"] = "quarter",
        ["month"] = "month", ["mm"] = "month", ["m"] = "month", ["dayofyear"] = "dayofyear", ["dy"] = "dayofyear", ["y"] = "dayofyear",
        ["day"] = "day", ["dd"] = "day", ["d"] = "day", ["week"] = "week", ["wk"] = "week", ["ww"] = "week",
        ["weekday"] = "weekday", ["dw"] = "weekday", ["w"] = "weekday", ["hour"] = "hour", ["hh"] = "hour",
        ["minute"] = "minute", ["mi"] = "minute", ["n"] = "minute", ["second"] = "second", ["ss"] = "second", ["s"] = "second",
        ["millisecond"] = "millisecond", ["ms"] = "millisecond",
    };

    static readonly HashSet<string> TypeNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "nvarchar", "varchar", "nchar", "char", "ntext", "text", "sysname", "xml", "sql_variant", "datetime", "smalldatetime",
        "datetime2", "date", "time", "datetimeoffset", "bit", "uniqueidentifier", "money", "smallmoney", "tinyint", "smallint",
        "int", "bigint", "decimal", "numeric", "float", "real", "image", "varbinary", "binary", "rowversion"
    };

    static readonly HashSet<string> NotColumnNames = new(StringComparer.OrdinalIgnoreCase)
    { "AS", "NOT", "NULL", "DEFAULT", "KEY", "PRIMARY", "TABLE", "COLUMN", "ADD", "CONSTRAINT", "UNIQUE", "CHECK", "REFERENCES" };

    /// <summary>Writes a T-SQL type (tokens from..to) as a PostgreSQL type; strings in CREATE TABLE become citext.</summary>
    string MapType(int from, int to, bool inDdl)
    {
        string name = t[from].T.ToLowerInvariant();
        string args = "";
        if (from + 1 < to && t[from + 1].P("("))
        {
            int c = Close(from + 1, to);
            args = "(" + string.Join("", t.GetRange(from + 2, c - from - 2).Select(x => x.T)) + ")";
        }
        bool max = args.Equals("(max)", StringComparison.OrdinalIgnoreCase);
        switch (name)
        {
            case "nvarchar": case "varchar": case "sysname":
                return inDdl ? "citext" : max || args == "" ? "text" : "varchar" + args;
            case "nchar": case "char":
                return inDdl ? "citext" : "char" + args;
            case "ntext": case "text": case "xml": case "sql_variant":
                return inDdl ? "citext" : "text";
            case "datetime": return "timestamp(3)";
            case "smalldatetime": return "timestamp(0)";
            case "datetime2": return "timestamp";
            case "datetimeoffset": return "timestamptz";
            case "bit": return "boolean";
            case "uniqueidentifier": return "uuid";
            case "money": return "numeric(19,4)";
            case "smallmoney": return "numeric(10,4)";
            case "tinyint": return "smallint";
            case "image": case "varbinary": case "binary": case "rowversion": return "bytea";
            case "float": return args == "" ? "double precision" : "float" + args;
            default: return name + args;
        }
    }

    int TypeEnd(int from, int to) => from + 1 < to && t[from + 1].P("(") ? Close(from + 1, to) + 1 : from + 1;

    void Emit(int from, int to, StringBuilder sb)
    {
        for (int i = from; i < to;)
            i = EmitOne(i, to, sb);
    }

    void Out(StringBuilder sb, string s)
    {
        if (sb.Length > 0 && sb[^1] != ' ' && sb[^1] != '(') sb.Append(' ');
        sb.Append(s);
    }

    int EmitOne(int i, int to, StringBuilder sb)
    {
        var k = t[i];
        switch (k.K)
        {
            case TK.Str:
                Out(sb, "'" + k.T + "'");
                return i + 1;
            case TK.Num:
                Out(sb, k.T.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? "'\\x" + k.T.Substring(2) + "'::bytea" : k.T);
                return i + 1;
            case TK.Var:
                return EmitVar(i, to, sb);
            case TK.Punct:
                if (k.P("(") && i + 2 < to && t[i + 1].K == TK.Word && Hints.Contains(t[i + 1].T) && t[i + 2].P(")"))
                    return i + 3; // old-style hint: FROM t a (NOLOCK)
                if (k.P("."))
                {
                    if (sb.Length > 0 && sb[^1] == ' ') sb.Length--;
                    sb.Append('.');
                }
                else if (sb.Length > 0 && sb[^1] == '.') sb.Append(k.T);
                else Out(sb, k.T);
                return i + 1;
            case TK.QIdent:
            case TK.Word:
                return EmitWord(i, to, sb);
        }
        return i + 1;
    }

    void Ident(StringBuilder sb, Tok k)
    {
        string s = k.K == TK.QIdent ? "\"" + k.T.ToLowerInvariant().Replace("\"", "\"\"") + "\"" : k.T;
        if (sb.Length > 0 && sb[^1] == '.') sb.Append(s); else Out(sb, s);
    }

    int EmitVar(int i, int to, StringBuilder sb)
    {
        var k = t[i];
        if (k.T.StartsWith("@@"))
        {
            if (k.T.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) { Out(sb, "tsql_identity()::numeric(38,0)"); return i + 1; }
            throw new SqlError("The stand-in for SQL Server does not support " + k.T + ".");
        }
        if (ps != null && ps.TryGetValue(k.T, out var p)) { Out(sb, p.Literal()); return i + 1; }
        throw new SqlError("Must declare the scalar variable \"" + k.T + "\".", 137);
    }

    int EmitWord(int i, int to, StringBuilder sb)
    {
        var k = t[i];
        bool call = At(i + 1, to, "(");
        string u = k.K == TK.Word ? k.T.ToUpperInvariant() : null;

        // db.dbo.X, [db].[dbo].[X], db..X and dbo.X
        if (k.IsIdent && At(i + 1, to, ".") && i + 2 < to && (t[i + 2].P(".") || (t[i + 2].IsIdent && t[i + 2].T.Equals("dbo", StringComparison.OrdinalIgnoreCase) && At(i + 3, to, "."))))
        {
            if (!(i > 0 && t[i - 1].P(".")))
            {
                string db = k.T.ToLowerInvariant();
                int next = t[i + 2].P(".") ? i + 3 : i + 4;
                if (db != currentDb)
                {
                    res.Schemas.Add(db);
                    Ident(sb, new Tok(TK.QIdent, db, false));
                    sb.Append('.');
                }
                return next;
            }
        }
        if (k.IsIdent && k.T.Equals("dbo", StringComparison.OrdinalIgnoreCase) && At(i + 1, to, ".") && !(i > 0 && t[i - 1].P(".")))
            return i + 2;

        if (u == null) // [name]
        {
            if (ddl && i > 0 && (t[i - 1].IsIdent && !NotColumnNames.Contains(t[i - 1].T)) && TypeNames.Contains(k.T))
                return EmitType(i, to, sb);
            Ident(sb, k);
            return i + 1;
        }

        if (sb.Length > 0 && sb[^1] == '.') { sb.Append(k.T); return i + 1; } // a column after "alias."

        switch (u)
        {
            case "SELECT":
            {
                Out(sb, "SELECT");
                int j = i + 1;
                if (AtWord(j, to, "DISTINCT") || AtWord(j, to, "ALL")) { Out(sb, t[j].T); j++; }
                if (!AtWord(j, to, "TOP")) return j;
                j++;
                var limit = new StringBuilder();
                if (At(j, to, "(")) { int c = Close(j, to); Emit(j + 1, c, limit); j = c + 1; }
                else { Emit(j, j + 1, limit); j++; }
                bool percent = false;
                if (AtWord(j, to, "PERCENT")) { percent = true; j++; }
                if (AtWord(j, to, "WITH") && AtWord(j + 1, to, "TIES")) j += 2;
                if (AtWord(j, to, "DISTINCT")) { Out(sb, "DISTINCT"); j++; }
                int end = j, depth = 0;
                for (; end < to; end++)
                {
                    if (t[end].P("(")) depth++;
                    else if (t[end].P(")")) { if (depth == 0) break; depth--; }
                    else if (depth == 0 && (t[end].Is("UNION") || t[end].Is("EXCEPT") || t[end].Is("INTERSECT"))) break;
                }
                Emit(j, end, sb);
                if (!percent) Out(sb, "LIMIT " + limit.ToString().Trim());
                return end;
            }
            case "WITH":
                if (At(i + 1, to, "(")) return Close(i + 1, to) + 1; // table hints, index options
                break;
            case "LIKE":
                Out(sb, "ILIKE");
                return i + 1;
            case "ISNULL":
                if (call) { Out(sb, "COALESCE"); return i + 1; }
                break;
            case "SCOPE_IDENTITY":
                if (call) { Out(sb, "tsql_identity()::numeric(38,0)"); return Close(i + 1, to) + 1; }
                break;
            case "CONVERT":
            case "TRY_CONVERT":
                if (call)
                {
                    int c = Close(i + 1, to);
                    var a = Args(i + 1, c);
                    if (a.Count < 2) break;
                    string type = MapType(a[0].from, a[0].to, false);
                    var expr = new StringBuilder();
                    Emit(a[1].from, a[1].to, expr);
                    bool stringType = type.StartsWith("varchar") || type.StartsWith("char") || type == "text";
                    if (a.Count > 2 && stringType)
                    {
                        var style = new StringBuilder();
                        Emit(a[2].from, a[2].to, style);
                        Out(sb, "CAST(tsql_style(" + expr + ", " + style + ") AS " + type + ")");
                    }
                    else Out(sb, "CAST(" + expr + " AS " + type + ")");
                    return c + 1;
                }
                break;
            case "CAST":
            case "TRY_CAST":
                if (call)
                {
                    int c = Close(i + 1, to);
                    int asAt = -1, depth = 0;
                    for (int j = i + 2; j < c; j++)
                    {
                        if (t[j].P("(")) depth++;
                        else if (t[j].P(")")) depth--;
                        else if (depth == 0 && t[j].Is("AS")) asAt = j;
                    }
                    if (asAt < 0) break;
                    var expr = new StringBuilder();
                    Emit(i + 2, asAt, expr);
                    Out(sb, "CAST(" + expr + " AS " + MapType(asAt + 1, c, false) + ")");
                    return c + 1;
                }
                break;
            case "DATEADD":
            case "DATEDIFF":
            case "DATEPART":
                if (call && i + 3 < to && (t[i + 2].K == TK.Word || t[i + 2].K == TK.Str) && t[i + 3].P(","))
                {
                    string unit = Units.TryGetValue(t[i + 2].T, out var un) ? un : t[i + 2].T.ToLowerInvariant();
                    Out(sb, k.T.ToLowerInvariant() + "('" + unit + "'");
                    return i + 3;
                }
                break;
            case "COUNT":
                if (call)
                {
                    int c = Close(i + 1, to);
                    if (AtWord(c + 1, to, "OVER") && At(c + 2, to, "(")) c = Close(c + 2, to);
                    var inner = new StringBuilder("count");
                    Emit(i + 1, c + 1, inner);
                    Out(sb, "CAST(" + inner + " AS int)");
                    return c + 1;
                }
                break;
            case "INSERT":
                if (i == 0 && !AtWord(1, to, "INTO")) { Out(sb, "INSERT INTO"); return 1; }
                break;
            case "DELETE":
                if (i == 0 && !AtWord(1, to, "FROM")) { Out(sb, "DELETE FROM"); return 1; }
                break;
            case "IF":
                // IF OBJECT_ID('x') IS NOT NULL DROP TABLE x / IF OBJECT_ID('x') IS NULL CREATE TABLE x (...)
                if (i == 0 && AtWord(1, to, "OBJECT_ID") && At(2, to, "("))
                {
                    int c = Close(2, to);
                    if (AtWord(c + 1, to, "IS") && AtWord(c + 2, to, "NOT") && AtWord(c + 3, to, "NULL") && AtWord(c + 4, to, "DROP") && AtWord(c + 5, to, "TABLE"))
                    {
                        Out(sb, "DROP TABLE IF EXISTS");
                        return c + 6;
                    }
                    if (AtWord(c + 1, to, "IS") && AtWord(c + 2, to, "NULL") && AtWord(c + 3, to, "CREATE") && AtWord(c + 4, to, "TABLE"))
                    {
                        ddl = createTable = res.Ddl = true;
                        Out(sb, "CREATE TABLE IF NOT EXISTS");
                        return c + 5;
                    }
                }
                break;
        }

        if (ddl)
        {
            switch (u)
            {
                case "CLUSTERED": case "NONCLUSTERED": case "ASC": case "DESC":
                    return i + 1;
                case "ON":
                    if (i + 1 < to && t[i + 1].IsIdent && t[i + 1].T.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)) return i + 2;
                    break;
                case "TEXTIMAGE_ON":
                    return i + 2;
                case "IDENTITY":
                    Out(sb, "GENERATED BY DEFAULT AS IDENTITY");
                    return call ? Close(i + 1, to) + 1 : i + 1;
            }
            if (i > 0 && t[i - 1].IsIdent && !NotColumnNames.Contains(t[i - 1].T) && TypeNames.Contains(k.T))
                return EmitType(i, to, sb);
        }
        Ident(sb, k);
        return i + 1;
    }

    int EmitType(int i, int to, StringBuilder sb)
    {
        Out(sb, MapType(i, to, createTable || ddl));
        return TypeEnd(i, to);
    }
}
