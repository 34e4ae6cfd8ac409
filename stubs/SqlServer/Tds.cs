// SQL Server stand-in: TDS 7.4 wire format (packets, tokens, typed values) as System.Data.SqlClient speaks it.
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads whole TDS messages (one or more packets up to EOM) from the socket.</summary>
sealed class TdsReader
{
    readonly Stream s;
    public TdsReader(Stream s) { this.s = s; }
    public (byte type, byte status, byte[] data)? ReadMessage()
    {
        var ms = new MemoryStream(); byte type = 0, status0 = 0; bool first = true;
        var h = new byte[8];
        while (true)
        {
            if (!ReadFull(h, 8)) return null;
            int len = BinaryPrimitives.ReadUInt16BigEndian(h.AsSpan(2));
            var body = new byte[len - 8];
            if (!ReadFull(body, body.Length)) return null;
            if (first) { type = h[0]; status0 = h[1]; first = false; }
            ms.Write(body);
            if ((h[1] & 1) != 0) return (type, status0, ms.ToArray());
        }
    }
    bool ReadFull(byte[] b, int n)
    {
        int o = 0;
        while (o < n) { int r = s.Read(b, o, n - o); if (r <= 0) return false; o += r; }
        return true;
    }
}

/// <summary>Builds a response token stream and sends it as type-4 packets.</summary>
sealed class TdsWriter
{
    readonly Stream s; readonly object sendLock;
    public int PacketSize = 4096;
    MemoryStream buf = new();
    public TdsWriter(Stream s, object sendLock) { this.s = s; this.sendLock = sendLock; }
    public long Length => buf.Length;
    public void Discard() => buf.SetLength(0);
    public void B(byte v) => buf.WriteByte(v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); buf.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); buf.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); buf.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); buf.Write(b); }
    public void Bytes(ReadOnlySpan<byte> b) => buf.Write(b);
    public void BVarChar(string v) { v ??= ""; B((byte)v.Length); Bytes(Encoding.Unicode.GetBytes(v)); }
    public void UsVarChar(string v) { v ??= ""; U16(v.Length); Bytes(Encoding.Unicode.GetBytes(v)); }

    /// <summary>Sends what is buffered; eom marks the end of the response.</summary>
    public void Flush(bool eom)
    {
        lock (sendLock)
        {
            var data = buf.ToArray(); int max = PacketSize - 8, off = 0;
            int sendLen = eom ? data.Length : data.Length / max * max;
            while (off < sendLen || (eom && off == 0 && data.Length == 0))
            {
                int n = Math.Min(max, sendLen - off);
                bool last = eom && off + n >= data.Length;
                var pkt = new byte[n + 8];
                pkt[0] = 4; pkt[1] = (byte)(last ? 1 : 0);
                BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
                // Header bytes 4 and 5 stay zero in this stub; SQL Server puts the session's SPID
                // there.
                pkt[6] = packetId++;
                Array.Copy(data, off, pkt, 8, n);
                s.Write(pkt, 0, pkt.Length);
                off += n;
                if (n == 0) break;
            }
            buf = new MemoryStream(); buf.Write(data, off, data.Length - off);
            if (eom) packetId = 1;
            s.Flush();
        }
    }
    byte packetId = 1;
    public void SendRaw(byte type, byte[] body)
    {
        lock (sendLock)
        {
            var pkt = new byte[body.Length + 8]; pkt[0] = type; pkt[1] = 1;
            // As in Flush, the SPID bytes of the header are left zero here, unlike SQL Server.
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)pkt.Length); pkt[6] = 1;
            body.CopyTo(pkt, 8); s.Write(pkt); s.Flush();
        }
    }

    // ---- tokens ----
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    public void Done(byte token, int status, int curCmd, long rows) { B(token); U16(status); U16(curCmd); I64(rows); }
    public void Error(bool info, int number, int cls, string msg, int line = 1)
    {
        var t = new TdsWriter(null, null);
        // The server name is fixed and the procedure name empty, and the state is always 1; SQL
        // Server sends its own instance name and the real state of the error.
        t.I32(number); t.B(1); t.B((byte)cls); t.UsVarChar(msg); t.BVarChar("EVVEROSQL"); t.BVarChar(""); t.I32(line);
        var body = t.buf.ToArray(); B(info ? (byte)0xAB : (byte)0xAA); U16(body.Length); Bytes(body);
    }
    public void EnvChange(byte type, string nv, string ov)
    {
        var t = new TdsWriter(null, null); t.B(type); t.BVarChar(nv); t.BVarChar(ov);
        var body = t.buf.ToArray(); B(0xE3); U16(body.Length); Bytes(body);
    }
    public void EnvChangeBin(byte type, byte[] nv, byte[] ov)
    {
        B(0xE3); U16(3 + nv.Length + ov.Length); B(type); B((byte)nv.Length); Bytes(nv); B((byte)ov.Length); Bytes(ov);
    }
    public void LoginAck()
    {
        var t = new TdsWriter(null, null);
        // The TDS version and server version are always the same, whatever version the client's
        // LOGIN7 asked for; SQL Server acknowledges the version it negotiated with the client.
        t.B(1); t.Bytes(new byte[] { 0x74, 0, 0, 4 }); t.BVarChar("Microsoft SQL Server"); t.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        var body = t.buf.ToArray(); B(0xAD); U16(body.Length); Bytes(body);
    }
}

/// <summary>One column's TDS type as sent in COLMETADATA or received in RPC/bulk metadata.</summary>
sealed class TdsType
{
    public byte Type; public int MaxLen; public byte Prec, Scale; public bool Plp; public byte[] Collation;
    public string Name; public bool Nullable = true, Identity;

    public void WriteInfo(TdsWriter w)
    {
        w.B(Type);
        switch (Type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: w.B((byte)MaxLen); break;
            case 0x6A: case 0x6C: w.B(17); w.B(Prec); w.B(Scale); break;
            case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: w.B(Scale); break;
            // String columns are always described with the one fixed collation, even when the type
            // was read with another; SQL Server sends each column's own collation.
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: w.U16(Plp ? 0xFFFF : MaxLen); w.Bytes(TdsWriter.Collation); break;
            case 0xA5: case 0xAD: w.U16(Plp ? 0xFFFF : MaxLen); break;
            default: throw new NotSupportedException("type " + Type);
        }
    }

    public static TdsType ReadInfo(BinaryReader r)
    {
        var t = new TdsType { Type = r.ReadByte() };
        switch (t.Type)
        {
            case 0x30: t.MaxLen = 1; break; case 0x34: t.MaxLen = 2; break; case 0x38: t.MaxLen = 4; break; case 0x7F: t.MaxLen = 8; break;
            case 0x32: t.MaxLen = 1; break; case 0x3B: t.MaxLen = 4; break; case 0x3E: t.MaxLen = 8; break;
            case 0x3D: t.MaxLen = 8; break; case 0x3A: t.MaxLen = 4; break; case 0x3C: t.MaxLen = 8; break; case 0x7A: t.MaxLen = 4; break;
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: t.MaxLen = r.ReadByte(); break;
            case 0x6A: case 0x6C: case 0x37: case 0x3F: t.MaxLen = r.ReadByte(); t.Prec = r.ReadByte(); t.Scale = r.ReadByte(); break;
            case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: t.Scale = r.ReadByte(); break;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                t.MaxLen = r.ReadUInt16(); t.Plp = t.MaxLen == 0xFFFF; t.Collation = r.ReadBytes(5); break;
            case 0xA5: case 0xAD: t.MaxLen = r.ReadUInt16(); t.Plp = t.MaxLen == 0xFFFF; break;
            case 0x63: case 0x23: case 0x22:
                t.MaxLen = r.ReadInt32(); if (t.Type != 0x22) t.Collation = r.ReadBytes(5); break;
            // The XML schema collection names are read and dropped, so typed XML is handled as
            // plain XML, where SQL Server validates it against the collection.
            case 0xF1: if (r.ReadByte() != 0) { ReadBVar(r); ReadBVar(r); ReadUsVar(r); } t.Plp = true; break;
            default: throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2"));
        }
        return t;
    }
    public static string ReadBVar(BinaryReader r) { int n = r.ReadByte(); return Encoding.Unicode.GetString(r.ReadBytes(n * 2)); }
    public static string ReadUsVar(BinaryReader r) { int n = r.ReadUInt16(); return Encoding.Unicode.GetString(r.ReadBytes(n * 2)); }

    static readonly DateTime Base1900 = new(1900, 1, 1), Base1 = new(1, 1, 1);
    bool IsUnicode => Type is 0xE7 or 0xEF or 0x63 or 0xF1;

    /// <summary>Reads one value in this type's encoding (RPC parameter or bulk row); DBNull for NULL.</summary>
    public object ReadValue(BinaryReader r, bool textPtrs = true)
    {
        byte[] data;
        switch (Type)
        {
            case 0x30: return (int)r.ReadByte(); case 0x34: return (int)r.ReadInt16(); case 0x38: return r.ReadInt32(); case 0x7F: return r.ReadInt64();
            case 0x32: return r.ReadByte() != 0; case 0x3B: return (double)r.ReadSingle(); case 0x3E: return r.ReadDouble();
            case 0x3D: return DecodeDateTime(r.ReadBytes(8)); case 0x3A: { var d = r.ReadUInt16(); var m = r.ReadUInt16(); return Base1900.AddDays(d).AddMinutes(m); }
            case 0x3C: { long hi = r.ReadInt32(); uint lo = r.ReadUInt32(); return ((hi << 32) | lo) / 10000m; }
            case 0x7A: return r.ReadInt32() / 10000m;
            case 0x63: case 0x23: case 0x22:
                {
                    int tp = r.ReadByte(); if (tp == 0) return DBNull.Value;
                    r.ReadBytes(tp); r.ReadBytes(8); int n = r.ReadInt32(); data = r.ReadBytes(n); break;
                }
        }
        if (Plp)
        {
            ulong total = r.ReadUInt64();
            if (total == ulong.MaxValue) return DBNull.Value;
            var ms = new MemoryStream();
            while (true) { int n = r.ReadInt32(); if (n == 0) break; ms.Write(r.ReadBytes(n)); }
            data = ms.ToArray();
        }
        else if (Type is 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD)
        {
            int n = r.ReadUInt16(); if (n == 0xFFFF) return DBNull.Value; data = r.ReadBytes(n);
        }
        else if (Type is 0x63 or 0x23 or 0x22) { data = null; }
        else
        {
            int n = r.ReadByte(); if (n == 0) return DBNull.Value; data = r.ReadBytes(n);
        }
        switch (Type)
        {
            case 0xE7: case 0xEF: case 0x63: case 0xF1: return Encoding.Unicode.GetString(data);
            case 0xA7: case 0xAF: case 0x23: return Encoding.Latin1.GetString(data);
            case 0xA5: case 0xAD: case 0x22: return data;
            case 0x26: return data.Length switch { 1 => (int)data[0], 2 => (int)BitConverter.ToInt16(data), 4 => BitConverter.ToInt32(data), _ => BitConverter.ToInt64(data) };
            case 0x68: return data[0] != 0;
            case 0x6D: return data.Length == 4 ? BitConverter.ToSingle(data) : BitConverter.ToDouble(data);
            case 0x6E: return data.Length == 4 ? BitConverter.ToInt32(data) / 10000m : ((((long)BitConverter.ToInt32(data, 0)) << 32) | BitConverter.ToUInt32(data, 4)) / 10000m;
            case 0x6F:
                if (data.Length == 4) return Base1900.AddDays(BitConverter.ToUInt16(data)).AddMinutes(BitConverter.ToUInt16(data, 2));
                return DecodeDateTime(data);
            case 0x6A: case 0x6C:
                {
                    var mag = new byte[16]; Array.Copy(data, 1, mag, 0, data.Length - 1);
                    var bi = new System.Numerics.BigInteger(mag, isUnsigned: true);
                    decimal v = (decimal)bi; for (int i = 0; i < Scale; i++) v /= 10;
                    return data[0] == 1 ? v : -v;
                }
            case 0x24: return new Guid(data);
            case 0x28: return Base1.AddDays(data[0] | data[1] << 8 | data[2] << 16);
            case 0x29: return new TimeSpan(Ticks(data, data.Length) );
            case 0x2A: { int tl = data.Length - 3; var d = Base1.AddDays(data[tl] | data[tl + 1] << 8 | data[tl + 2] << 16); return d.AddTicks(Ticks(data, tl)); }
            case 0x2B: { int tl = data.Length - 5; var d = Base1.AddDays(data[tl] | data[tl + 1] << 8 | data[tl + 2] << 16); short off = BitConverter.ToInt16(data, tl + 3); return new DateTimeOffset(d.AddTicks(Ticks(data, tl)).AddMinutes(off), TimeSpan.FromMinutes(off)); }
        }
        throw new NotSupportedException("TDS value type 0x" + Type.ToString("X2"));
    }
    long Ticks(byte[] data, int n)
    {
        long v = 0; for (int i = n - 1; i >= 0; i--) v = (v << 8) | data[i];
        for (int i = Scale; i < 7; i++) v *= 10;
        return v;
    }
    static DateTime DecodeDateTime(byte[] d)
    {
        int days = BitConverter.ToInt32(d, 0); uint ticks = BitConverter.ToUInt32(d, 4);
        return Base1900.AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
    }

    /// <summary>Writes one value of a result row in this type's encoding.</summary>
    public void WriteValue(TdsWriter w, object v)
    {
        bool isNull = v == null || v is DBNull;
        switch (Type)
        {
            case 0x26:
                if (isNull) { w.B(0); return; }
                w.B((byte)MaxLen);
                long l = Convert.ToInt64(v);
                if (MaxLen == 1) w.B((byte)l); else if (MaxLen == 2) w.U16((int)l); else if (MaxLen == 4) w.I32((int)l); else w.I64(l);
                return;
            case 0x68: if (isNull) { w.B(0); return; } w.B(1); w.B((byte)(Convert.ToBoolean(v) ? 1 : 0)); return;
            case 0x6D:
                if (isNull) { w.B(0); return; }
                w.B((byte)MaxLen);
                if (MaxLen == 4) w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); else w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                return;
            case 0x6A:
                {
                    if (isNull) { w.B(0); return; }
                    decimal d = Convert.ToDecimal(v); d = Math.Round(d, Scale);
                    var bi = new System.Numerics.BigInteger(Math.Abs(d) * Pow10(Scale));
                    var mag = bi.ToByteArray(isUnsigned: true);
                    w.B(17); w.B((byte)(d >= 0 ? 1 : 0)); var m16 = new byte[16]; Array.Copy(mag, m16, Math.Min(16, mag.Length)); w.Bytes(m16);
                    return;
                }
            case 0x6F:
                {
                    if (isNull) { w.B(0); return; }
                    var dt = ToDateTime(v);
                    // Values before 1753 are quietly raised to the first day of 1753 here, whereas
                    // SQL Server rejects dates outside the datetime range.
                    if (dt < new DateTime(1753, 1, 1)) dt = new DateTime(1753, 1, 1);
                    int days = (int)(dt.Date - Base1900).TotalDays;
                    uint ticks = (uint)Math.Round((dt - dt.Date).TotalMilliseconds * 0.3);
                    w.B(8); w.I32(days); w.U32(ticks); return;
                }
            case 0x28:
                {
                    if (isNull) { w.B(0); return; }
                    int days = (int)(ToDateTime(v).Date - Base1).TotalDays; w.B(3); w.B((byte)days); w.B((byte)(days >> 8)); w.B((byte)(days >> 16)); return;
                }
            case 0x29:
                {
                    if (isNull) { w.B(0); return; }
                    var ts = v is TimeSpan t ? t : ToDateTime(v).TimeOfDay; long ticks = ts.Ticks;
                    w.B(5); for (int i = 0; i < 5; i++) w.B((byte)(ticks >> (8 * i))); return;
                }
            case 0x24: if (isNull) { w.B(0); return; } w.B(16); w.Bytes(((Guid)v).ToByteArray()); return;
        }
        byte[] data = isNull ? null : Type is 0xA5 or 0xAD ? (byte[])v : Encoding.Unicode.GetBytes(v is string s ? s : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
        if (Plp)
        {
            if (isNull) { w.I64(-1); return; }
            w.I64(data.Length);
            if (data.Length > 0) { w.I32(data.Length); w.Bytes(data); }
            w.I32(0);
            return;
        }
        if (isNull) { w.U16(0xFFFF); return; }
        if (Type == 0xEF && data.Length < MaxLen) { var p = new byte[MaxLen]; data.CopyTo(p, 0); for (int i = data.Length; i < MaxLen; i += 2) p[i] = 0x20; data = p; }
        w.U16(data.Length); w.Bytes(data);
    }
    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }
    static DateTime ToDateTime(object v) => v switch { DateTime d => d, DateTimeOffset o => o.LocalDateTime, DateOnly d => d.ToDateTime(TimeOnly.MinValue), _ => Convert.ToDateTime(v) };

    /// <summary>T-SQL type name for this TDS type (used to declare RPC parameters).</summary>
    public string SqlTypeName() => Type switch
    {
        0x30 or 0x34 or 0x38 or 0x7F or 0x26 => MaxLen switch { 1 => "tinyint", 2 => "smallint", 8 => "bigint", _ => "int" },
        0x32 or 0x68 => "bit",
        0x3B or 0x3E or 0x6D => MaxLen == 4 ? "real" : "float",
        0x3D or 0x3A or 0x6F => "datetime",
        0x6A or 0x6C => $"decimal({Prec},{Scale})",
        0x6E or 0x3C or 0x7A => "money",
        0x24 => "uniqueidentifier",
        0x28 => "date", 0x29 => "time", 0x2A => "datetime2", 0x2B => "datetimeoffset",
        0xA5 or 0xAD or 0x22 => "varbinary(max)",
        _ => "nvarchar(max)"
    };
}
