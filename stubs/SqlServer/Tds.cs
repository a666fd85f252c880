// Stand-in for SQL Server for this project (AlviZo SRM): the TDS protocol (packets, tokens, RPC parameters).
using System.Buffers.Binary;
using System.Data.SqlTypes;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

static class PacketType
{
    public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
}

sealed class TdsMessage
{
    public byte Type;
    public byte Status;
    public byte[] Data;
    public bool ResetConnection => (Status & 0x08) != 0;
    public bool ResetSkipTran => (Status & 0x10) != 0;
}

/// <summary>Reads and writes TDS messages (sequences of packets) on a socket stream.</summary>
sealed class TdsStream
{
    readonly Stream s;
    readonly object writeLock = new();
    public int PacketSize = 4096;
    public TdsStream(Stream s) { this.s = s; }

    bool ReadExact(byte[] buf, int n)
    {
        int off = 0;
        while (off < n)
        {
            int r = s.Read(buf, off, n - off);
            if (r <= 0) return false;
            off += r;
        }
        return true;
    }

    public TdsMessage Read()
    {
        var head = new byte[8];
        var ms = new MemoryStream();
        TdsMessage m = null;
        while (true)
        {
            if (!ReadExact(head, 8)) return null;
            int len = (head[2] << 8) | head[3];
            var body = new byte[Math.Max(0, len - 8)];
            if (!ReadExact(body, body.Length)) return null;
            m ??= new TdsMessage { Type = head[0], Status = head[1] };
            ms.Write(body);
            if ((head[1] & 0x01) != 0) break;
        }
        m.Data = ms.ToArray();
        return m;
    }

    public void Write(byte type, byte[] data)
    {
        lock (writeLock)
        {
            int max = Math.Max(512, PacketSize) - 8, off = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - off);
                bool last = off + n >= data.Length;
                var p = new byte[n + 8];
                p[0] = type; p[1] = (byte)(last ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
                p[6] = id++;
                Buffer.BlockCopy(data, off, p, 8, n);
                s.Write(p, 0, p.Length);
                off += n;
            } while (off < data.Length);
            s.Flush();
        }
    }
}

/// <summary>A result column as sent in COLMETADATA.</summary>
sealed class Col
{
    public string Name;
    public byte Type;     // 0x26 INTN, 0x68 BITN, 0x6D FLTN, 0x6A DECIMALN, 0x6F DATETIMN, 0x24 GUID, 0xE7 NVARCHAR, 0xA5 VARBINARY
    public byte Len;      // for the byte-length types
    public byte Prec, Scale;
    public bool Max;      // nvarchar(max) / varbinary(max), sent as PLP
}

/// <summary>Builds the token stream of one reply.</summary>
sealed class TokenWriter
{
    public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 }; // Chinese_PRC_CI_AS (code page 936)
    public readonly MemoryStream Ms = new();
    int lastDoneStatus = -1;

    public void U8(int v) => Ms.WriteByte((byte)v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); Ms.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); Ms.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); Ms.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); Ms.Write(b); }
    public void Bytes(byte[] b) => Ms.Write(b);
    public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s.Substring(0, 255); U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { s ??= ""; if (s.Length > 65535) s = s.Substring(0, 65535); U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    byte[] Sub(Action<TokenWriter> f) { var w = new TokenWriter(); f(w); return w.Ms.ToArray(); }

    public void EnvChange(int type, string newValue, string oldValue)
    {
        var b = Sub(w => { w.U8(type); w.BVarChar(newValue); w.BVarChar(oldValue); });
        U8(0xE3); U16(b.Length); Bytes(b);
    }

    public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
    {
        var b = Sub(w => { w.U8(type); w.U8(newValue.Length); w.Bytes(newValue); w.U8(oldValue.Length); w.Bytes(oldValue); });
        U8(0xE3); U16(b.Length); Bytes(b);
    }

    public void Message(bool error, int number, int cls, string text)
    {
        var b = Sub(w => { w.I32(number); w.U8(1); w.U8(cls); w.UsVarChar(text); w.BVarChar("SQLSTANDIN"); w.BVarChar(""); w.I32(1); });
        U8(error ? 0xAA : 0xAB); U16(b.Length); Bytes(b);
    }

    public void LoginAck()
    {
        var b = Sub(w => { w.U8(1); w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); w.BVarChar("Microsoft SQL Server"); w.U8(16); w.U8(0); w.U8(0x0F); w.U8(0xA0); });
        U8(0xAD); U16(b.Length); Bytes(b);
    }

    public const int DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

    public void DoneToken(byte token, int status, int curCmd, long count)
    {
        U8(token);
        lastDoneStatus = (int)Ms.Position;
        U16(status); U16(curCmd); I64(count);
    }

    /// <summary>Clears DONE_MORE on the last DONE written (the end of a batch).</summary>
    public void EndLastDone()
    {
        if (lastDoneStatus < 0) return;
        var buf = Ms.GetBuffer();
        buf[lastDoneStatus] = (byte)(buf[lastDoneStatus] & ~DoneMore);
    }

    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    public void ColMetadata(IList<Col> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            I32(0); U16(0x0009); // user type; nullable, updateable unknown
            U8(c.Type);
            switch (c.Type)
            {
                case 0xE7: U16(c.Max ? 0xFFFF : 8000); Bytes(Collation); break;
                case 0xA5: U16(c.Max ? 0xFFFF : 8000); break;
                case 0x6A: U8(17); U8(c.Prec); U8(c.Scale); break;
                default: U8(c.Len); break;
            }
            BVarChar(c.Name);
        }
    }

    static readonly DateTime Epoch1900 = new(1900, 1, 1);

    public void Row(IList<Col> cols, object[] vals)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            var c = cols[i];
            object v = vals[i];
            bool isNull = v == null || v is DBNull;
            switch (c.Type)
            {
                case 0x26:
                    if (isNull) { U8(0); break; }
                    long l = Convert.ToInt64(v);
                    U8(c.Len);
                    if (c.Len == 1) U8((int)l); else if (c.Len == 2) U16((int)l); else if (c.Len == 4) I32((int)l); else I64(l);
                    break;
                case 0x68:
                    if (isNull) U8(0); else { U8(1); U8((bool)v ? 1 : 0); }
                    break;
                case 0x6D:
                    if (isNull) { U8(0); break; }
                    U8(c.Len);
                    if (c.Len == 4) I32(BitConverter.SingleToInt32Bits(Convert.ToSingle(v)));
                    else I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v)));
                    break;
                case 0x6A:
                    if (isNull) { U8(0); break; }
                    var sd = new SqlDecimal((decimal)v);
                    sd = SqlDecimal.AdjustScale(sd, c.Scale - sd.Scale, true);
                    U8(17); U8(sd.IsPositive ? 1 : 0);
                    foreach (int d in sd.Data) I32(d);
                    break;
                case 0x6F:
                    if (isNull) { U8(0); break; }
                    var dt = (DateTime)v;
                    int days = (int)Math.Floor((dt.Date - Epoch1900).TotalDays);
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    if (ticks >= 300L * 86400) { ticks = 0; days++; }
                    U8(8); I32(days); U32((uint)ticks);
                    break;
                case 0x24:
                    if (isNull) U8(0); else { U8(16); Bytes(((Guid)v).ToByteArray()); }
                    break;
                case 0xE7:
                case 0xA5:
                    byte[] data = isNull ? null : c.Type == 0xE7 ? Encoding.Unicode.GetBytes((string)v) : (byte[])v;
                    if (c.Max)
                    {
                        if (data == null) { I64(-1); break; }
                        I64(data.Length);
                        if (data.Length > 0) { I32(data.Length); Bytes(data); }
                        I32(0);
                    }
                    else if (data == null) U16(0xFFFF);
                    else { U16(data.Length); Bytes(data); }
                    break;
            }
        }
    }
}

/// <summary>Reads the payload of client messages: LOGIN7, SQL batch, RPC and transaction-manager requests.</summary>
sealed class PayloadReader
{
    readonly byte[] d;
    public int Pos;
    public PayloadReader(byte[] data) { d = data; }
    public bool More => Pos < d.Length;
    public byte Peek() => d[Pos];
    public byte U8() => d[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(Pos)); Pos += 4; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(Pos)); Pos += 4; return v; }
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(d.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = d.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string BVarChar() { int n = U8(); return Encoding.Unicode.GetString(Bytes(n * 2)); }
    public string UsVarChar() { int n = U16(); return Encoding.Unicode.GetString(Bytes(n * 2)); }
    public string Rest() => Encoding.Unicode.GetString(d, Pos, d.Length - Pos);

    public void SkipAllHeaders()
    {
        if (d.Length - Pos < 4) return;
        int total = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(Pos));
        if (total >= 4 && total <= d.Length - Pos) Pos += total;
    }

    public string Utf16At(int offset, int chars) =>
        chars == 0 || offset + chars * 2 > d.Length ? "" : Encoding.Unicode.GetString(d, offset, chars * 2);

    static Encoding EncodingOf(byte[] collation)
    {
        int lcid = (collation[0] | collation[1] << 8 | collation[2] << 16) & 0xFFFFF;
        int cp = collation[4] != 0 ? 1252 : (lcid & 0x3FF) switch { 0x04 => lcid == 0x404 || lcid == 0xC04 || lcid == 0x1404 ? 950 : 936, 0x11 => 932, 0x12 => 949, 0x19 => 1251, 0x08 => 1253, 0x1F => 1254, _ => 1252 };
        try { return Encoding.GetEncoding(cp); } catch { return Encoding.Latin1; }
    }

    byte[] Plp()
    {
        ulong total = (ulong)I64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true)
        {
            int n = I32();
            if (n == 0) break;
            ms.Write(d, Pos, n); Pos += n;
        }
        return ms.ToArray();
    }

    static decimal Dec(byte[] mag, bool positive, int scale)
    {
        var bi = new BigInteger(mag, isUnsigned: true, isBigEndian: false);
        var v = new SqlDecimal((byte)38, (byte)scale, positive, ToInts(bi));
        return v.Value;
    }

    static int[] ToInts(BigInteger bi)
    {
        var r = new int[4];
        for (int i = 0; i < 4; i++) { r[i] = (int)(uint)(bi & uint.MaxValue); bi >>= 32; }
        return r;
    }

    static readonly DateTime Epoch1900 = new(1900, 1, 1);

    static DateTime Date3(byte[] b, int off) => DateTime.MinValue.AddDays(b[off] | b[off + 1] << 8 | b[off + 2] << 16);

    static long TimeTicks(byte[] b, int off, int len, int scale)
    {
        long v = 0;
        for (int i = len - 1; i >= 0; i--) v = (v << 8) | b[off + i];
        for (int i = scale; i < 7; i++) v *= 10;
        return v;
    }

    /// <summary>Reads TYPE_INFO and the value of one RPC parameter.</summary>
    public Param ParamValue()
    {
        var p = new Param();
        byte type = U8();
        switch (type)
        {
            case 0x1F: return p;
            case 0x30: p.Value = (long)U8(); return p;
            case 0x34: p.Value = (long)(short)U16(); return p;
            case 0x38: p.Value = (long)I32(); return p;
            case 0x7F: p.Value = I64(); return p;
            case 0x32: p.Value = U8() != 0; return p;
            case 0x3B: p.Value = (double)BitConverter.Int32BitsToSingle(I32()); p.Real = true; return p;
            case 0x3E: p.Value = BitConverter.Int64BitsToDouble(I64()); return p;
            case 0x3C: { long hi = I32(); long lo = U32(); p.Value = ((hi << 32) | lo) / 10000m; return p; }
            case 0x7A: p.Value = I32() / 10000m; return p;
            case 0x3D: { int days = I32(); uint t = U32(); p.Value = Epoch1900.AddDays(days).AddMilliseconds(Math.Round(t * 10 / 3.0)); /* SQL Server shows .123 for 1/300 s ticks */ return p; }
            case 0x3A: { int days = U16(); int mins = U16(); p.Value = Epoch1900.AddDays(days).AddMinutes(mins); return p; }
            case 0x26:
            {
                U8(); int len = U8();
                p.Value = len switch { 0 => null, 1 => (long)U8(), 2 => (long)(short)U16(), 4 => (long)I32(), _ => (object)I64() };
                return p;
            }
            case 0x68: { U8(); int len = U8(); p.Value = len == 0 ? null : U8() != 0; return p; }
            case 0x6D:
            {
                U8(); int len = U8();
                if (len == 4) { p.Value = (double)BitConverter.Int32BitsToSingle(I32()); p.Real = true; }
                else if (len == 8) p.Value = BitConverter.Int64BitsToDouble(I64());
                return p;
            }
            case 0x6E:
            {
                U8(); int len = U8();
                if (len == 4) p.Value = I32() / 10000m;
                else if (len == 8) { long hi = I32(); long lo = U32(); p.Value = ((hi << 32) | lo) / 10000m; }
                return p;
            }
            case 0x6F:
            {
                U8(); int len = U8();
                if (len == 4) { int days = U16(); int mins = U16(); p.Value = Epoch1900.AddDays(days).AddMinutes(mins); }
                else if (len == 8) { int days = I32(); uint t = U32(); p.Value = Epoch1900.AddDays(days).AddMilliseconds(Math.Round(t * 10 / 3.0)); /* SQL Server shows .123 for 1/300 s ticks */ }
                return p;
            }
            case 0x37: case 0x3F: case 0x6A: case 0x6C:
            {
                U8(); U8(); int scale = U8(); int len = U8();
                if (len == 0) return p;
                bool pos = U8() == 1;
                p.Value = Dec(Bytes(len - 1), pos, scale);
                return p;
            }
            case 0x24: { U8(); int len = U8(); if (len == 16) p.Value = new Guid(Bytes(16)); return p; }
            case 0x28: { int len = U8(); if (len == 3) p.Value = Date3(Bytes(3), 0); return p; }
            case 0x29:
            {
                int scale = U8(); int len = U8();
                if (len > 0) p.Value = new TimeSpan(TimeTicks(Bytes(len), 0, len, scale));
                return p;
            }
            case 0x2A:
            {
                int scale = U8(); int len = U8();
                if (len == 0) return p;
                var b = Bytes(len);
                p.Value = Date3(b, len - 3).AddTicks(TimeTicks(b, 0, len - 3, scale));
                return p;
            }
            case 0x2B:
            {
                int scale = U8(); int len = U8();
                if (len == 0) return p;
                var b = Bytes(len);
                var utc = Date3(b, len - 5).AddTicks(TimeTicks(b, 0, len - 5, scale));
                short off = (short)(b[len - 2] | b[len - 1] << 8);
                p.Value = new DateTimeOffset(utc.AddMinutes(off), TimeSpan.FromMinutes(off));
                return p;
            }
            case 0xA5: case 0xAD:
            {
                int max = U16();
                if (max == 0xFFFF) { p.Value = Plp(); return p; }
                int len = U16();
                if (len != 0xFFFF) p.Value = Bytes(len);
                return p;
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF:
            {
                int max = U16();
                var coll = Bytes(5);
                byte[] raw;
                if (max == 0xFFFF) raw = Plp();
                else { int len = U16(); raw = len == 0xFFFF ? null : Bytes(len); }
                if (raw != null) p.Value = type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(raw) : EncodingOf(coll).GetString(raw);
                return p;
            }
            case 0x23: case 0x63: case 0x22:
            {
                I32();
                byte[] coll = type == 0x22 ? null : Bytes(5);
                int len = I32();
                if (len < 0) return p;
                var raw = Bytes(len);
                p.Value = type == 0x22 ? raw : type == 0x63 ? Encoding.Unicode.GetString(raw) : EncodingOf(coll).GetString(raw);
                return p;
            }
            case 0xF1:
            {
                if (U8() != 0) { BVarChar(); BVarChar(); UsVarChar(); }
                var raw = Plp();
                if (raw != null) p.Value = Encoding.Unicode.GetString(raw);
                return p;
            }
            default:
                throw new SqlError($"The stand-in for SQL Server does not support parameters of TDS type 0x{type:X2}.");
        }
    }
}
