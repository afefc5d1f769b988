// SQL Server stand-in: the TDS 7.4 response tokens (MS-TDS 2.2.7).
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
    public enum TdsType : byte { IntN = 0x26, BitN = 0x68, FltN = 0x6D, DateTimeN = 0x6F, NVarChar = 0xE7 }

    public sealed class TdsColumn
    {
        public string Name;
        public TdsType Type;
        public byte Size;
        public bool Max;

        public static TdsColumn For(string name, string declared, IEnumerable<object> values)
        {
            var c = new TdsColumn { Name = name, Type = TdsType.NVarChar };
            string type = declared is null or "INTEGER" or "REAL" or "TEXT" or "BLOB" ? "" : declared.ToLowerInvariant();
            object sample = values.FirstOrDefault(v => v != null);
            if (type.StartsWith("smallint")) { c.Type = TdsType.IntN; c.Size = 2; }
            else if (type.StartsWith("tinyint")) { c.Type = TdsType.IntN; c.Size = 1; }
            else if (type.StartsWith("bigint")) { c.Type = TdsType.IntN; c.Size = 8; }
            else if (type.StartsWith("int") || (type.Length == 0 && sample is long))
            {
                c.Type = TdsType.IntN;
                c.Size = (byte)(values.All(v => v is not long l || (l >= int.MinValue && l <= int.MaxValue)) ? 4 : 8);
            }
            else if (type.StartsWith("bit")) { c.Type = TdsType.BitN; c.Size = 1; }
            else if (type.StartsWith("float") || type.StartsWith("real") || type.StartsWith("decimal") || type.StartsWith("numeric") || type.Contains("money") ||
                     (type.Length == 0 && sample is double)) { c.Type = TdsType.FltN; c.Size = 8; }
            else if (type.Contains("date")) { c.Type = TdsType.DateTimeN; c.Size = 8; }
            if (c.Type == TdsType.NVarChar)
                c.Max = type.Contains("max") || type.EndsWith("text") || values.Any(v => v != null && Str(v).Length > 4000);
            return c;
        }

        public static string Str(object v) => v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    public sealed class TdsWriter
    {
        public const byte DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream m_Out = new MemoryStream();

        public byte[] ToArray() => m_Out.ToArray();
        public bool IsEmpty => m_Out.Length == 0;

        private void Byte(byte b) => m_Out.WriteByte(b);
        private void UShort(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); m_Out.Write(b); }
        private void Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); m_Out.Write(b); }
        private void Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); m_Out.Write(b); }
        private void Bytes(byte[] b) => m_Out.Write(b);
        private void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        private void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>A token whose 2-byte length precedes its body.</summary>
        private void Sized(byte token, Action<TdsWriter> body)
        {
            var inner = new TdsWriter();
            body(inner);
            byte[] data = inner.ToArray();
            Byte(token);
            UShort(data.Length);
            Bytes(data);
        }

        public void EnvChange(byte type, string newValue, string oldValue) =>
            Sized(0xE3, w => { w.Byte(type); w.BVarChar(newValue); w.BVarChar(oldValue); });

        public void EnvChangeCollation() =>
            Sized(0xE3, w => { w.Byte(7); w.Byte((byte)Collation.Length); w.Bytes(Collation); w.Byte(0); });

        public void LoginAck() =>
            Sized(0xAD, w =>
            {
                w.Byte(1);
                w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                w.BVarChar("Microsoft SQL Server");
                w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            });

        public void Error(int number, byte severity, string message, bool info = false) =>
            Sized(info ? (byte)0xAB : (byte)0xAA, w =>
            {
                w.Int(number);
                w.Byte(1);
                w.Byte(severity);
                w.UsVarChar(message.Length > 4000 ? message.Substring(0, 4000) : message);
                w.BVarChar("SQLSTANDIN");
                w.BVarChar("");
                w.Int(1);
            });

        /// <summary>DONE for a batch statement; DONEINPROC, then RETURNSTATUS and DONEPROC at the end of an RPC.</summary>
        public void Done(bool rpc, bool last, long count, bool counted, int command, bool error = false)
        {
            int status = (counted ? DoneCount : 0) | (error ? DoneError : 0);
            if (!rpc)
            {
                DoneToken(0xFD, status | (last ? 0 : DoneMore), count, command);
                return;
            }
            if (!error) DoneToken(0xFF, status | DoneMore, count, command);
            if (last || error)
            {
                Byte(0x79);
                Int(error ? 1 : 0);
                DoneToken(0xFE, error ? DoneError : 0, 0, 0xE0);
            }
        }

        /// <summary>DONE, DONEINPROC or DONEPROC; command is the statement's kind (0xC1 SELECT, 0xC3 INSERT, 0xC4 DELETE, 0xC5 UPDATE).</summary>
        public void DoneToken(byte token, int status, long count, int command = 0)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Long(count);
        }

        public void ColumnMetadata(TdsColumn[] columns)
        {
            Byte(0x81);
            UShort(columns.Length);
            foreach (TdsColumn c in columns)
            {
                Int(0);
                UShort(0x0001);
                Byte((byte)c.Type);
                if (c.Type == TdsType.NVarChar)
                {
                    UShort(c.Max ? 0xFFFF : 8000);
                    Bytes(Collation);
                }
                else Byte(c.Size);
                BVarChar(c.Name);
            }
        }

        public void Row(TdsColumn[] columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Length; i++)
            {
                TdsColumn c = columns[i];
                object v = values[i];
                switch (c.Type)
                {
                    case TdsType.IntN:
                        if (v == null || !long.TryParse(TdsColumn.Str(v), NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) { Byte(0); break; }
                        Byte(c.Size);
                        Span<byte> b = stackalloc byte[8];
                        BinaryPrimitives.WriteInt64LittleEndian(b, l);
                        m_Out.Write(b.Slice(0, c.Size));
                        break;
                    case TdsType.BitN:
                        if (v == null) { Byte(0); break; }
                        Byte(1);
                        Byte((byte)(TdsColumn.Str(v) is "0" or "" or "False" ? 0 : 1));
                        break;
                    case TdsType.FltN:
                        if (v == null) { Byte(0); break; }
                        Byte(8);
                        Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, CultureInfo.InvariantCulture)));
                        break;
                    case TdsType.DateTimeN:
                        if (v == null) { Byte(0); break; }
                        DateTime d = SqlEngine.ToDate(v);
                        Byte(8);
                        Int((d.Date - new DateTime(1900, 1, 1)).Days);
                        Int((int)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                        break;
                    default:
                        byte[] text = v == null ? null : Encoding.Unicode.GetBytes(TdsColumn.Str(v));
                        if (!c.Max)
                        {
                            UShort(text == null ? 0xFFFF : text.Length);
                            if (text != null) Bytes(text);
                        }
                        else if (text == null) Long(-1);
                        else
                        {
                            Long(text.Length);
                            if (text.Length > 0) { Int(text.Length); Bytes(text); }
                            Int(0);
                        }
                        break;
                }
            }
        }
    }
}
