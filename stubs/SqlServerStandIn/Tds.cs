// Stand-in for Microsoft SQL Server: the TDS wire format (MS-TDS) that System.Data.SqlClient speaks:
// packets, tokens, TYPE_INFO and values. Only the types and tokens that the server's SQL needs.
using System;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    static class TdsPacket
    {
        public const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, BulkLoad = 7, TransactionManager = 14, Login7 = 16, PreLogin = 18;

        /// <summary>Reads one message (all packets up to end of message); null at end of stream.</summary>
        public static byte[] Read(Stream s, out byte type, out byte status)
        {
            var data = new MemoryStream();
            var header = new byte[8];
            type = 0; status = 0;
            while (true)
            {
                if (!ReadFull(s, header, 8)) return null;
                type = header[0];
                status |= header[1];
                int len = (header[2] << 8) | header[3];
                var body = new byte[len - 8];
                if (!ReadFull(s, body, body.Length)) return null;
                data.Write(body, 0, body.Length);
                if ((header[1] & 1) != 0) return data.ToArray();
            }
        }

        static bool ReadFull(Stream s, byte[] buf, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = s.Read(buf, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        public static void Write(Stream s, byte type, byte[] data, int packetSize)
        {
            int chunk = packetSize - 8, offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                bool last = offset + n >= data.Length;
                var packet = new byte[n + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = id++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                s.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
            s.Flush();
        }
    }

    /// <summary>Little-endian reader over one message.</summary>
    sealed class TdsReader
    {
        readonly byte[] d;
        public int Pos;
        public TdsReader(byte[] data, int pos = 0) { d = data; Pos = pos; }
        public bool More => Pos < d.Length;
        public byte Byte() => d[Pos++];
        public byte Peek() => d[Pos];
        public ushort UShort() { var v = BitConverter.ToUInt16(d, Pos); Pos += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(d, Pos); Pos += 4; return v; }
        public ulong ULong() { var v = BitConverter.ToUInt64(d, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(d, Pos, b, 0, n); Pos += n; return b; }
        public string Unicode(int chars) { var s = Encoding.Unicode.GetString(d, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() => Unicode(Byte());
        public string UsVarChar() => Unicode(UShort());
        public void SkipAllHeaders() { Pos += BitConverter.ToInt32(d, Pos); }
    }

    /// <summary>Little-endian writer that collects one reply.</summary>
    sealed class TdsWriter
    {
        public readonly MemoryStream Buf = new MemoryStream();
        public void Byte(byte b) => Buf.WriteByte(b);
        public void UShort(int v) { Byte((byte)v); Byte((byte)(v >> 8)); }
        public void Int(int v) => Buf.Write(BitConverter.GetBytes(v));
        public void Long(long v) => Buf.Write(BitConverter.GetBytes(v));
        public void Bytes(byte[] b) => Buf.Write(b, 0, b.Length);
        public void BVarChar(string s) { s ??= ""; Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { s ??= ""; UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void Done(byte token, int status, int curCmd, long count)
        {
            Byte(token); UShort(status); UShort(curCmd); Long(count);
        }

        public void Error(int number, byte cls, string message)
        {
            var body = new TdsWriter();
            body.Int(number); body.Byte(1); body.Byte(cls);
            body.UsVarChar(message); body.BVarChar("SqlServerStandIn"); body.BVarChar(""); body.Int(1);
            Byte(0xAA); UShort((int)body.Buf.Length); Bytes(body.Buf.ToArray());
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3); UShort(3 + newValue.Length + oldValue.Length);
            Byte(type);
            Byte((byte)newValue.Length); Bytes(newValue);
            Byte((byte)oldValue.Length); Bytes(oldValue);
        }

        public void EnvChangeString(byte type, string newValue, string oldValue)
        {
            var n = Encoding.Unicode.GetBytes(newValue);
            var o = Encoding.Unicode.GetBytes(oldValue);
            Byte(0xE3); UShort(3 + n.Length + o.Length);
            Byte(type);
            Byte((byte)newValue.Length); Bytes(n);
            Byte((byte)oldValue.Length); Bytes(o);
        }

        public byte[] ToArray() => Buf.ToArray();
    }

    /// <summary>A TDS TYPE_INFO: read from requests (RPC parameters, bulk load) and written in replies.</summary>
    sealed class TdsType
    {
        public byte Id;
        public int Length;
        public byte Precision, Scale;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        public const byte Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, Int8 = 0x7F, Flt4 = 0x3B, Flt8 = 0x3E,
            DateTime4 = 0x3A, DateTime = 0x3D, Money = 0x3C, Money4 = 0x7A, Null = 0x1F,
            IntN = 0x26, BitN = 0x68, Guid = 0x24, FltN = 0x6D, DateTimeN = 0x6F, MoneyN = 0x6E, DecimalN = 0x6A, NumericN = 0x6C,
            DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B,
            BigVarBinary = 0xA5, BigBinary = 0xAD, BigVarChar = 0xA7, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF,
            Text = 0x23, NText = 0x63, Image = 0x22, Xml = 0xF1;

        public bool IsPlp => Id == Xml || ((Id == BigVarBinary || Id == BigVarChar || Id == NVarChar) && Length == 0xFFFF);
        public bool IsUnicode => Id == NVarChar || Id == NChar || Id == NText || Id == Xml;
        public bool IsLongText => Id == Text || Id == NText || Id == Image;

        public static TdsType Of(byte id, int length = 0) => new TdsType { Id = id, Length = length };
        public static TdsType NVarCharMax => Of(NVarChar, 0xFFFF);

        public static TdsType Read(TdsReader r)
        {
            var t = new TdsType { Id = r.Byte() };
            switch (t.Id)
            {
                case Int1: case Bit: t.Length = 1; break;
                case Int2: t.Length = 2; break;
                case Int4: case Flt4: case DateTime4: case Money4: t.Length = 4; break;
                case Int8: case Flt8: case DateTime: case Money: t.Length = 8; break;
                case Null: break;
                case IntN: case BitN: case Guid: case FltN: case DateTimeN: case MoneyN: t.Length = r.Byte(); break;
                case DecimalN: case NumericN: t.Length = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
                case DateN: break;
                case TimeN: case DateTime2N: case DateTimeOffsetN: t.Scale = r.Byte(); break;
                case BigVarBinary: case BigBinary: t.Length = r.UShort(); break;
                case BigVarChar: case BigChar: case NVarChar: case NChar: t.Length = r.UShort(); r.Bytes(5); break;
                case Text: case NText: t.Length = r.Int(); r.Bytes(5); break;
                case Image: t.Length = r.Int(); break;
                case Xml:
                    if (r.Byte() != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); }
                    break;
                default: throw new NotSupportedException("TDS type 0x" + t.Id.ToString("X2") + " is not supported by the stand-in");
            }
            return t;
        }

        /// <summary>A value after its type info: in a row (bulk load) or, with <paramref name="rpc"/>, as an RPC parameter,
        /// where text, ntext and image have no text pointer, only their length.</summary>
        public object ReadValue(TdsReader r, bool rpc = false)
        {
            switch (Id)
            {
                case Null: return null;
                case Int1: case Int2: case Int4: case Int8: case Bit: case Flt4: case Flt8: case DateTime: case DateTime4: case Money: case Money4:
                    return Decode(r.Bytes(Length));
                case IntN: case BitN: case Guid: case FltN: case DateTimeN: case MoneyN: case DecimalN: case NumericN:
                case DateN: case TimeN: case DateTime2N: case DateTimeOffsetN:
                    {
                        int n = r.Byte();
                        return n == 0 ? null : Decode(r.Bytes(n));
                    }
                case Text: case NText: case Image:
                    {
                        if (rpc)
                        {
                            int length = r.Int();
                            return length == -1 ? null : Decode(r.Bytes(length));
                        }
                        int ptr = r.Byte();
                        if (ptr == 0) return null;
                        r.Bytes(ptr + 8);
                        return Decode(r.Bytes(r.Int()));
                    }
            }
            if (IsPlp)
            {
                ulong total = r.ULong();
                if (total == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                for (int n = r.Int(); n != 0; n = r.Int()) ms.Write(r.Bytes(n));
                return Decode(ms.ToArray());
            }
            int len = r.UShort();
            return len == 0xFFFF ? null : Decode(r.Bytes(len));
        }

        object Decode(byte[] b)
        {
            switch (Id)
            {
                case Int1: case Int2: case Int4: case Int8: case IntN:
                    return b.Length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => (object)BitConverter.ToInt64(b) };
                case Bit: case BitN: return b[0] != 0;
                case Guid: return new Guid(b);
                case Flt4: case Flt8: case FltN: return b.Length == 4 ? BitConverter.ToSingle(b) : (object)BitConverter.ToDouble(b);
                case Money: case Money4: case MoneyN:
                    return b.Length == 4 ? BitConverter.ToInt32(b) / 10000m
                        : (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                case DateTime: case DateTime4: case DateTimeN:
                    return b.Length == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToInt32(b, 4) / 0.3));
                case DecimalN: case NumericN:
                    {
                        var mag = new BigInteger(b.AsSpan(1), isUnsigned: true);
                        var v = (decimal)mag / (decimal)BigInteger.Pow(10, Scale);
                        return b[0] == 1 ? v : -v;
                    }
                case DateN: return new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16);
                case TimeN: case DateTime2N: case DateTimeOffsetN:
                    {
                        int tl = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
                        long units = 0;
                        for (int i = tl - 1; i >= 0; i--) units = (units << 8) | b[i];
                        var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - Scale));
                        if (Id == TimeN) return time;
                        var dt = new DateTime(1, 1, 1).AddDays(b[tl] | b[tl + 1] << 8 | b[tl + 2] << 16).Add(time);
                        if (Id == DateTime2N) return dt;
                        return new DateTimeOffset(dt, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(BitConverter.ToInt16(b, tl + 3)));
                    }
                case BigVarBinary: case BigBinary: case Image: return b;
                case BigVarChar: case BigChar: case Text: return Encoding.Latin1.GetString(b);
                default:
                    var s = Encoding.Unicode.GetString(b);
                    return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public void WriteInfo(TdsWriter w)
        {
            w.Byte(Id);
            switch (Id)
            {
                case IntN: case BitN: case Guid: case FltN: case DateTimeN: case MoneyN: w.Byte((byte)Length); break;
                case DecimalN: case NumericN: w.Byte((byte)Length); w.Byte(Precision); w.Byte(Scale); break;
                case BigVarBinary: case BigBinary: w.UShort(Length); break;
                case BigVarChar: case BigChar: case NVarChar: case NChar: w.UShort(Length); w.Bytes(Collation); break;
                case Xml: w.Byte(0); break;
                default: throw new NotSupportedException("TDS type 0x" + Id.ToString("X2") + " can't be written by the stand-in");
            }
        }

        public void WriteValue(TdsWriter w, object v)
        {
            if (v == DBNull.Value) v = null;
            if (IsPlp)
            {
                if (v == null) { w.Long(-1); return; }
                var b = Id == BigVarBinary ? (byte[])v : Id == BigVarChar ? Encoding.Latin1.GetBytes(Str(v)) : Encoding.Unicode.GetBytes(Str(v));
                w.Long(b.Length);
                if (b.Length > 0) { w.Int(b.Length); w.Bytes(b); }
                w.Int(0);
                return;
            }
            switch (Id)
            {
                case BigVarBinary: case BigBinary: case BigVarChar: case BigChar: case NVarChar: case NChar:
                    {
                        if (v == null) { w.UShort(0xFFFF); return; }
                        var b = Id == BigVarBinary || Id == BigBinary ? (byte[])v : IsUnicode ? Encoding.Unicode.GetBytes(Str(v)) : Encoding.Latin1.GetBytes(Str(v));
                        w.UShort(b.Length); w.Bytes(b);
                        return;
                    }
            }
            if (v == null) { w.Byte(0); return; }
            switch (Id)
            {
                case IntN:
                    w.Byte((byte)Length);
                    switch (Length)
                    {
                        case 1: w.Byte(Convert.ToByte(v)); break;
                        case 2: w.UShort(Convert.ToInt16(v)); break;
                        case 4: w.Int(Convert.ToInt32(v)); break;
                        default: w.Long(Convert.ToInt64(v)); break;
                    }
                    break;
                case BitN: w.Byte(1); w.Byte((byte)(Convert.ToBoolean(v is string s ? s == "1" || s.ToLowerInvariant() == "true" : v) ? 1 : 0)); break;
                case Guid: w.Byte(16); w.Bytes(v is Guid g ? g.ToByteArray() : System.Guid.Parse(v.ToString()).ToByteArray()); break;
                case FltN:
                    w.Byte((byte)Length);
                    if (Length == 4) w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); else w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                    break;
                case MoneyN:
                    {
                        long m = (long)Math.Round(Convert.ToDecimal(v) * 10000m);
                        w.Byte(8); w.Int((int)(m >> 32)); w.Int((int)m);
                        break;
                    }
                case DateTimeN:
                    {
                        var dt = v is DateTimeOffset o ? o.UtcDateTime : Convert.ToDateTime(v);
                        int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                        long ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                        if (ticks >= 25920000) { days++; ticks = 0; }
                        w.Byte(8); w.Int(days); w.Int((int)ticks);
                        break;
                    }
                case DecimalN: case NumericN:
                    {
                        var d = Convert.ToDecimal(v);
                        var mag = BigInteger.Abs(new BigInteger(Math.Round(Math.Abs(d) * (decimal)Math.Pow(10, Scale))));
                        w.Byte((byte)Length); w.Byte((byte)(d >= 0 ? 1 : 0));
                        var bytes = new byte[Length - 1];
                        mag.ToByteArray(isUnsigned: true).CopyTo(bytes, 0);
                        w.Bytes(bytes);
                        break;
                    }
                default: throw new NotSupportedException("TDS type 0x" + Id.ToString("X2") + " can't be written by the stand-in");
            }
        }

        static string Str(object v) => v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
    }
}
