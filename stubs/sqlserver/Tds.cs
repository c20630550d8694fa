// TDS 7.4 framing for the SQL Server stand-in: packets in and out, the tokens it answers with,
// and the typed values the clients send in RPC parameters and bulk-load rows (MS-TDS).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Frames TDS messages over a network stream and builds and parses their contents for this SQL
    /// Server stub. TdsStream joins incoming packets into one message, stopping at the
    /// end-of-message flag, and splits outgoing payloads into packets of PacketSize. TdsReader
    /// walks a received message with a moving Pos, first reading a TYPE_INFO into a TypeInfo and
    /// then the value it describes. TokenWriter appends response tokens to one buffer, whose bytes
    /// are then passed to Send as a single payload. Unlike a real server, Send leaves the SPID and
    /// window bytes of every packet header at zero.
    /// </summary>
    public class TdsStream
    {
        private readonly NetworkStream stream;
        public int PacketSize = 4096;

        public TdsStream(NetworkStream stream)
        {
            this.stream = stream;
        }

        // Reads packets up to the end-of-message flag; null when the client has gone.
        public byte[] ReadMessage(out byte type)
        {
            type = 0;
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header, 8))
                {
                    return null;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadExactly(body, body.Length))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    return false;
                }
                done += n;
            }
            return true;
        }

        public void Send(byte type, byte[] payload)
        {
            int max = PacketSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(max, payload.Length - offset);
                bool last = offset + size >= payload.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)((size + 8) & 0xFF);
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            }
            while (offset < payload.Length);
            stream.Flush();
        }
    }

    // One result column as sent in COLMETADATA: Kind is b(it), i(nt), l(ong), f(loat), d(ecimal),
    // t (datetime) or s (nvarchar).
    public class ResultColumn
    {
        public string Name;
        public char Kind;
        public int Length = 4000;
        public byte Precision = 18;
        public byte Scale;
        public bool Identity;
    }

    public class TokenWriter
    {
        /// <summary>
        /// Every string column and every collation change in this stub uses this one fixed
        /// collation, whereas SQL Server sends the collation of the actual database or column.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray()
        {
            return ms.ToArray();
        }

        public void Byte(int b)
        {
            ms.WriteByte((byte)b);
        }

        public void Bytes(byte[] b)
        {
            ms.Write(b, 0, b.Length);
        }

        public void UShort(int v)
        {
            Byte(v & 0xFF);
            Byte((v >> 8) & 0xFF);
        }

        public void Int(int v)
        {
            Bytes(BitConverter.GetBytes(v));
        }

        public void Long(long v)
        {
            Bytes(BitConverter.GetBytes(v));
        }

        public void BVarChar(string s)
        {
            Byte(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void UsVarChar(string s)
        {
            UShort(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            byte[] n = Encoding.Unicode.GetBytes(newValue);
            byte[] o = Encoding.Unicode.GetBytes(oldValue);
            Byte(0xE3);
            UShort(3 + n.Length + o.Length);
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChangeCollation()
        {
            Byte(0xE3);
            UShort(3 + Collation.Length);
            Byte(7);
            Byte(Collation.Length);
            Bytes(Collation);
            Byte(0);
        }

        /// <summary>
        /// The TDS version and server version in this acknowledgement are fixed bytes, whereas a
        /// real server reports its own versions.
        /// </summary>
        public void LoginAck()
        {
            string name = "Microsoft SQL Server";
            Byte(0xAD);
            UShort(1 + 4 + 1 + name.Length * 2 + 4);
            Byte(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(name);
            Bytes(new byte[] { 13, 0, 0x10, 0x00 });
        }

        public void Message(bool error, int number, string text)
        {
            string server = "standin";
            Byte(error ? 0xAA : 0xAB);
            UShort(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            Int(number);
            Byte(1);
            Byte(error ? 16 : 0);
            UsVarChar(text);
            BVarChar(server);
            BVarChar("");
            Int(1);
        }

        // token is 0xFD (DONE), 0xFE (DONEPROC) or 0xFF (DONEINPROC); a count is sent when count >= 0.
        public void Done(int token, int status, int curCmd, long count)
        {
            Byte(token);
            UShort(status | (count >= 0 ? 0x10 : 0));
            UShort(curCmd);
            Long(Math.Max(count, 0));
        }

        // RETURNVALUE of an int output parameter.
        public void ReturnValue(string name, int value)
        {
            Byte(0xAC);
            UShort(0);
            BVarChar(name);
            Byte(1);
            Int(0);
            UShort(0x01);
            Byte(0x26);
            Byte(4);
            Byte(4);
            Int(value);
        }

        public void ReturnStatus(int value)
        {
            Byte(0x79);
            Int(value);
        }

        public void ColMetadata(List<ResultColumn> columns)
        {
            Byte(0x81);
            UShort(columns.Count);
            foreach (ResultColumn c in columns)
            {
                Int(0);
                UShort(0x01 | 0x08 | (c.Identity ? 0x10 : 0));
                switch (c.Kind)
                {
                    case 'b':
                        Byte(0x68);
                        Byte(1);
                        break;
                    case 'i':
                        Byte(0x26);
                        Byte(4);
                        break;
                    case 'l':
                        Byte(0x26);
                        Byte(8);
                        break;
                    case 'f':
                        Byte(0x6D);
                        Byte(8);
                        break;
                    case 'd':
                        Byte(0x6A);
                        Byte(DecimalLength(c.Precision));
                        Byte(c.Precision);
                        Byte(c.Scale);
                        break;
                    case 't':
                        Byte(0x6F);
                        Byte(8);
                        break;
                    default:
                        Byte(0xE7);
                        UShort(c.Length < 0 || c.Length > 4000 ? 0xFFFF : c.Length * 2);
                        Bytes(Collation);
                        break;
                }
                BVarChar(c.Name ?? "");
            }
        }

        public static int DecimalLength(int precision)
        {
            return precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;
        }

        // Values must already be of the column's kind: bool, int, long, double, decimal, DateTime, string or null.
        public void Row(List<ResultColumn> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                ResultColumn c = columns[i];
                object v = values[i];
                if (v == null && c.Kind != 's')
                {
                    Byte(0);
                    continue;
                }
                switch (c.Kind)
                {
                    case 'b':
                        Byte(1);
                        Byte((bool)v ? 1 : 0);
                        break;
                    case 'i':
                        Byte(4);
                        Int((int)v);
                        break;
                    case 'l':
                        Byte(8);
                        Long((long)v);
                        break;
                    case 'f':
                        Byte(8);
                        Bytes(BitConverter.GetBytes((double)v));
                        break;
                    case 'd':
                        decimal d = Math.Round((decimal)v, c.Scale);
                        System.Numerics.BigInteger unscaled = new System.Numerics.BigInteger(Math.Abs(d) * Pow10(c.Scale));
                        int len = DecimalLength(c.Precision);
                        byte[] mag = new byte[len - 1];
                        byte[] raw = unscaled.ToByteArray();
                        Array.Copy(raw, mag, Math.Min(raw.Length, mag.Length));
                        Byte(len);
                        Byte(d < 0 ? 0 : 1);
                        Bytes(mag);
                        break;
                    case 't':
                        DateTime t = (DateTime)v;
                        Byte(8);
                        Int((t.Date - new DateTime(1900, 1, 1)).Days);
                        Int((int)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    default:
                        string s = v == null ? null : (string)v;
                        if (c.Length < 0 || c.Length > 4000)
                        {
                            if (s == null)
                            {
                                Long(-1);
                            }
                            else
                            {
                                byte[] b = Encoding.Unicode.GetBytes(s);
                                Long(b.Length);
                                if (b.Length > 0)
                                {
                                    Int(b.Length);
                                    Bytes(b);
                                }
                                Int(0);
                            }
                        }
                        else if (s == null)
                        {
                            UShort(0xFFFF);
                        }
                        else
                        {
                            byte[] b = Encoding.Unicode.GetBytes(s);
                            UShort(b.Length);
                            Bytes(b);
                        }
                        break;
                }
            }
        }

        private static decimal Pow10(int n)
        {
            decimal r = 1;
            for (int i = 0; i < n; i++)
            {
                r *= 10;
            }
            return r;
        }
    }

    // Reads the pieces of a client message: TYPE_INFO and the value that follows it.
    public class TdsReader
    {
        public readonly byte[] Data;
        public int Pos;

        public TdsReader(byte[] data, int pos)
        {
            Data = data;
            Pos = pos;
        }

        public bool AtEnd
        {
            get
            {
                return Pos >= Data.Length;
            }
        }

        public byte Byte()
        {
            return Data[Pos++];
        }

        public int UShort()
        {
            int v = Data[Pos] | (Data[Pos + 1] << 8);
            Pos += 2;
            return v;
        }

        public int Int()
        {
            int v = BitConverter.ToInt32(Data, Pos);
            Pos += 4;
            return v;
        }

        public long Long()
        {
            long v = BitConverter.ToInt64(Data, Pos);
            Pos += 8;
            return v;
        }

        public byte[] Bytes(int n)
        {
            byte[] b = new byte[n];
            Array.Copy(Data, Pos, b, 0, n);
            Pos += n;
            return b;
        }

        public string Unicode(int chars)
        {
            string s = Encoding.Unicode.GetString(Data, Pos, chars * 2);
            Pos += chars * 2;
            return s;
        }

        public string BVarChar()
        {
            return Unicode(Byte());
        }

        public void SkipAllHeaders()
        {
            int total = BitConverter.ToInt32(Data, Pos);
            Pos += total;
        }

        // TYPE_INFO of a parameter or bulk column.
        public TypeInfo ReadTypeInfo()
        {
            TypeInfo t = new TypeInfo();
            t.Type = Byte();
            switch (t.Type)
            {
                case 0x30: t.Length = 1; t.Fixed = true; break;
                case 0x32: t.Length = 1; t.Fixed = true; break;
                case 0x34: t.Length = 2; t.Fixed = true; break;
                case 0x38: t.Length = 4; t.Fixed = true; break;
                case 0x7F: t.Length = 8; t.Fixed = true; break;
                case 0x3B: t.Length = 4; t.Fixed = true; break;
                case 0x3E: t.Length = 8; t.Fixed = true; break;
                case 0x3D: t.Length = 8; t.Fixed = true; break;
                case 0x3A: t.Length = 4; t.Fixed = true; break;
                case 0x3C: t.Length = 8; t.Fixed = true; break;
                case 0x7A: t.Length = 4; t.Fixed = true; break;
                case 0x1F: t.Length = 0; t.Fixed = true; break;
                case 0x28: break;
                case 0x29:
                case 0x2A:
                case 0x2B:
                    t.Scale = Byte();
                    break;
                case 0x6A:
                case 0x6C:
                    t.Length = Byte();
                    t.Precision = Byte();
                    t.Scale = Byte();
                    break;
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                    t.Length = UShort();
                    Pos += 5;
                    break;
                case 0xA5:
                case 0xAD:
                    t.Length = UShort();
                    break;
                case 0x63:
                case 0x23:
                    t.Length = Int();
                    Pos += 5;
                    break;
                case 0x22:
                    t.Length = Int();
                    break;
                default:
                    t.Length = Byte();
                    break;
            }
            return t;
        }

        // The value of a parameter or bulk column: null, bool, long, double, decimal, DateTime, string or byte[].
        public object ReadValue(TypeInfo t)
        {
            switch (t.Type)
            {
                case 0x1F:
                    return null;
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                case 0xA5:
                case 0xAD:
                    {
                        byte[] b;
                        if (t.Length == 0xFFFF)
                        {
                            b = ReadPlp();
                        }
                        else
                        {
                            int n = UShort();
                            b = n == 0xFFFF ? null : Bytes(n);
                        }
                        return Decode(t.Type, b);
                    }
                case 0x63:
                case 0x23:
                case 0x22:
                    {
                        int n = Int();
                        return n < 0 ? null : Decode(t.Type, Bytes(n));
                    }
            }
            int len = t.Fixed ? t.Length : Byte();
            if (len == 0 && !t.Fixed)
            {
                return null;
            }
            int start = Pos;
            Pos += len;
            switch (t.Type)
            {
                case 0x30:
                case 0x32:
                case 0x34:
                case 0x38:
                case 0x7F:
                case 0x26:
                    return ReadInteger(start, len);
                case 0x68:
                    return Data[start] != 0;
                case 0x3B:
                case 0x3E:
                case 0x6D:
                    return len == 4 ? (double)BitConverter.ToSingle(Data, start) : BitConverter.ToDouble(Data, start);
                case 0x3C:
                case 0x7A:
                case 0x6E:
                    if (len == 4)
                    {
                        return BitConverter.ToInt32(Data, start) / 10000m;
                    }
                    return ((long)BitConverter.ToInt32(Data, start) << 32 | (uint)BitConverter.ToInt32(Data, start + 4)) / 10000m;
                case 0x3D:
                case 0x3A:
                case 0x6F:
                    if (len == 4)
                    {
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(Data, start)).AddMinutes(BitConverter.ToUInt16(Data, start + 2));
                    }
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(Data, start)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(Data, start + 4) / 0.3));
                case 0x6A:
                case 0x6C:
                    {
                        byte[] mag = new byte[len];
                        Array.Copy(Data, start + 1, mag, 0, len - 1);
                        decimal d = (decimal)new System.Numerics.BigInteger(mag);
                        for (int i = 0; i < t.Scale; i++)
                        {
                            d /= 10;
                        }
                        return Data[start] == 1 ? d : -d;
                    }
                case 0x28:
                    return DateFrom(start);
                case 0x29:
                case 0x2A:
                case 0x2B:
                    {
                        int timeLen = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
                        long ticks = 0;
                        for (int i = timeLen - 1; i >= 0; i--)
                        {
                            ticks = (ticks << 8) | Data[start + i];
                        }
                        for (int i = t.Scale; i < 7; i++)
                        {
                            ticks *= 10;
                        }
                        if (t.Type == 0x29)
                        {
                            return new DateTime(1900, 1, 1).AddTicks(ticks);
                        }
                        // For datetimeoffset (0x2B), the two offset bytes after the date are
                        // ignored. The result is therefore the stored UTC time rather than the
                        // local time with its offset, as SQL Server would keep it. Pos still
                        // passes over those bytes because it was already advanced by the full
                        // length.
                        return DateFrom(start + timeLen).AddTicks(ticks);
                    }
                case 0x24:
                    return new Guid(Bytes2(start, len)).ToString();
            }
            // Any type not handled above, such as sql_variant or a user-defined type, makes this
            // stub throw, where SQL Server would accept the value.
            throw new InvalidOperationException("The stand-in does not read TDS type 0x" + t.Type.ToString("X2") + ".");
        }

        private byte[] Bytes2(int start, int len)
        {
            byte[] b = new byte[len];
            Array.Copy(Data, start, b, 0, len);
            return b;
        }

        private long ReadInteger(int start, int len)
        {
            switch (len)
            {
                case 1: return Data[start];
                case 2: return BitConverter.ToInt16(Data, start);
                case 4: return BitConverter.ToInt32(Data, start);
                default: return BitConverter.ToInt64(Data, start);
            }
        }

        private DateTime DateFrom(int start)
        {
            int days = Data[start] | (Data[start + 1] << 8) | (Data[start + 2] << 16);
            return new DateTime(1, 1, 1).AddDays(days);
        }

        private byte[] ReadPlp()
        {
            long total = Long();
            if (total == -1)
            {
                return null;
            }
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                int chunk = Int();
                if (chunk == 0)
                {
                    break;
                }
                ms.Write(Data, Pos, chunk);
                Pos += chunk;
            }
            return ms.ToArray();
        }

        private static object Decode(byte type, byte[] b)
        {
            if (b == null)
            {
                return null;
            }
            // Non-Unicode varchar, char and text bytes are always decoded as Latin1 in this stub.
            // SQL Server instead uses the code page of the value's collation.
            if (type == 0xE7 || type == 0xEF || type == 0x63)
            {
                return Encoding.Unicode.GetString(b);
            }
            if (type == 0xA7 || type == 0xAF || type == 0x23)
            {
                return Encoding.Latin1.GetString(b);
            }
            return b;
        }
    }

    public class TypeInfo
    {
        public byte Type;
        public int Length;
        public bool Fixed;
        public byte Precision;
        public byte Scale;
    }
}
