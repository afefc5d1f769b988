// SQL Server stand-in: one client connection (MS-TDS 7.4: PRELOGIN, TLS inside TDS, LOGIN7, SQL batch, RPC sp_executesql, MARS/SMP).
using System.Buffers.Binary;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class TdsSession
    {
        private const byte Eom = 0x01;
        private readonly Server m_Server;
        private Stream m_Stream;
        private int m_PacketSize = 4096;
        private byte m_PacketId;
        private bool m_Mars;
        private SqlEngine m_Engine;
        private readonly Dictionary<ushort, MarsState> m_Sessions = new();

        private sealed class MarsState
        {
            public uint SendSeq;
            public uint ReceivedSeq;
            public readonly MemoryStream Message = new MemoryStream();
            public byte Type;
        }

        public TdsSession(Server server) { m_Server = server; }

        public void Run(TcpClient client)
        {
            using (client)
            {
                NetworkStream net = client.GetStream();
                m_Stream = net;
                try
                {
                    var (type, _, prelogin) = ReadMessage();
                    if (type != 0x12) return;
                    bool encrypt = PreLogin(prelogin);
                    if (encrypt)
                    {
                        var wrapper = new TlsOverTds(net);
                        var ssl = new SslStream(wrapper);
                        ssl.AuthenticateAsServer(new SslServerAuthenticationOptions
                        {
                            ServerCertificate = m_Server.Certificate,
                            EnabledSslProtocols = SslProtocols.Tls12,
                            ClientCertificateRequired = false
                        });
                        wrapper.Passthrough = true;
                        m_Stream = ssl;
                    }
                    var (login, _, data) = ReadMessage();
                    if (login != 0x10 || !Login(data)) return;
                    if (m_Mars) RunMars(); else RunPlain();
                }
                catch (Exception ex) when (ex is IOException || ex is AuthenticationException || ex is EndOfStreamException || ex is ObjectDisposedException)
                {
                }
                finally
                {
                    m_Engine?.Dispose();
                }
            }
        }

        private void ReadExactly(Span<byte> buffer)
        {
            m_Stream.ReadExactly(buffer);
        }

        /// <summary>A whole TDS message: its packets up to the one marked end of message.</summary>
        private (byte Type, byte Status, byte[] Data) ReadMessage()
        {
            var data = new MemoryStream();
            byte type = 0, status = 0;
            bool first = true;
            while (true)
            {
                byte[] header = new byte[8];
                ReadExactly(header);
                int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
                byte[] payload = new byte[length - 8];
                ReadExactly(payload);
                data.Write(payload);
                if (first) { type = header[0]; status = header[1]; first = false; }
                if ((header[1] & Eom) != 0) return (type, status, data.ToArray());
            }
        }

        /// <summary>Answers PRELOGIN; true when the connection is to be encrypted.</summary>
        private bool PreLogin(byte[] data)
        {
            byte clientEncrypt = 2, clientMars = 0;
            for (int i = 0; i < data.Length && data[i] != 0xFF; i += 5)
            {
                int offset = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(i + 1));
                int length = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(i + 3));
                if (length == 0 || offset >= data.Length) continue;
                if (data[i] == 0x01) clientEncrypt = data[offset];
                if (data[i] == 0x04) clientMars = data[offset];
            }
            bool encrypt = m_Server.Certificate != null && (clientEncrypt == 1 || clientEncrypt == 3);
            m_Mars = clientMars == 1;

            byte[][] options =
            {
                new byte[] { 15, 0, 0x07, 0xD0, 0, 0 },
                new byte[] { (byte)(encrypt ? 1 : 2) },
                new byte[] { 0 },
                new byte[] { m_Mars ? (byte)1 : (byte)0 }
            };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            var response = new MemoryStream();
            int dataOffset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                response.WriteByte(tokens[i]);
                response.WriteByte((byte)(dataOffset >> 8)); response.WriteByte((byte)dataOffset);
                response.WriteByte(0); response.WriteByte((byte)options[i].Length);
                dataOffset += options[i].Length;
            }
            response.WriteByte(0xFF);
            foreach (byte[] option in options) response.Write(option);
            SendPackets(response.ToArray(), null);
            return encrypt;
        }

        private bool Login(byte[] data)
        {
            string Field(int at) => Encoding.Unicode.GetString(data, BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at)), BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at + 2)) * 2);
            int requested = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(8));
            m_PacketSize = requested >= 512 && requested <= 32767 ? requested : 4096;
            string user = Field(40);
            byte[] password = Encoding.Unicode.GetBytes(Field(44));
            for (int i = 0; i < password.Length; i++)
            {
                byte b = (byte)(password[i] ^ 0xA5);
                password[i] = (byte)((b << 4) | (b >> 4));
            }
            string database = Field(68);
            if (string.IsNullOrEmpty(database)) database = m_Server.Databases.Keys.First();

            var writer = new TdsWriter();
            if (!m_Server.Logins.TryGetValue(user, out string expected) || expected != Encoding.Unicode.GetString(password))
            {
                writer.Error(18456, 14, "Login failed for user '" + user + "'.");
                writer.DoneToken(0xFD, TdsWriter.DoneError, 0);
                SendPackets(writer.ToArray(), null);
                return false;
            }
            if (!m_Server.Databases.TryGetValue(database, out string file))
            {
                writer.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                writer.Error(18456, 14, "Login failed for user '" + user + "'.");
                writer.DoneToken(0xFD, TdsWriter.DoneError, 0);
                SendPackets(writer.ToArray(), null);
                return false;
            }
            m_Engine = new SqlEngine(file);
            writer.EnvChange(1, database, "master");
            writer.EnvChangeCollation();
            writer.LoginAck();
            writer.EnvChange(4, m_PacketSize.ToString(), "4096");
            writer.DoneToken(0xFD, 0, 0);
            SendPackets(writer.ToArray(), null);
            return true;
        }

        private void RunPlain()
        {
            while (true)
            {
                var (type, _, data) = ReadMessage();
                SendPackets(Handle(type, data), null);
            }
        }

        /// <summary>MARS: every packet travels in an SMP frame (MS-SMP) of one of the client's sessions.</summary>
        private void RunMars()
        {
            byte[] header = new byte[16];
            while (true)
            {
                ReadExactly(header);
                byte flags = header[1];
                ushort sid = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2));
                uint length = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4));
                uint seq = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8));
                byte[] packet = new byte[length - 16];
                ReadExactly(packet);
                if (flags == 0x01) { m_Sessions[sid] = new MarsState(); continue; }
                if (flags == 0x04) { m_Sessions.Remove(sid); continue; }
                if (flags != 0x08 || !m_Sessions.TryGetValue(sid, out MarsState session)) continue;

                session.ReceivedSeq = seq;
                if (session.Message.Length == 0) session.Type = packet[0];
                session.Message.Write(packet, 8, packet.Length - 8);
                if ((packet[1] & Eom) == 0)
                {
                    SendSmp(sid, session, 0x02, Array.Empty<byte>());
                    continue;
                }
                byte[] message = session.Message.ToArray();
                session.Message.SetLength(0);
                SendPackets(Handle(session.Type, message), sid);
            }
        }

        private byte[] Handle(byte type, byte[] data)
        {
            var writer = new TdsWriter();
            try
            {
                switch (type)
                {
                    case 0x01:
                        m_Engine.Execute(Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), null, writer, false);
                        break;
                    case 0x03:
                        Rpc(data, writer);
                        break;
                    case 0x06:
                        writer.DoneToken(0xFD, TdsWriter.DoneAttn, 0);
                        break;
                    default:
                        writer.DoneToken(0xFD, 0, 0);
                        break;
                }
            }
            catch (Exception ex)
            {
                writer = new TdsWriter();
                writer.Error(ex is SqlError e ? e.Number : 8009, 16, ex.Message);
                writer.DoneToken(0xFD, TdsWriter.DoneError, 0);
            }
            return writer.ToArray();
        }

        /// <summary>The offset after ALL_HEADERS, when the request has them.</summary>
        private static int SkipHeaders(byte[] data)
        {
            if (data.Length < 22) return 0;
            int total = BinaryPrimitives.ReadInt32LittleEndian(data);
            int first = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(4));
            return total >= 22 && total <= data.Length && first >= 18 && first <= total - 4 ? total : 0;
        }

        /// <summary>sp_executesql: @stmt, @params (declarations), then the parameter values.</summary>
        private void Rpc(byte[] data, TdsWriter writer)
        {
            var reader = new TdsReader(data, SkipHeaders(data));
            int nameLength = reader.UShort();
            int procId = nameLength == 0xFFFF ? reader.UShort() : 0;
            string procName = nameLength == 0xFFFF ? null : reader.Chars(nameLength);
            reader.UShort();
            if (procId != 10 && !string.Equals(procName, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(2812, "Could not find stored procedure '" + (procName ?? procId.ToString()) + "'.");

            string statement = null;
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int index = 0; !reader.End; index++)
            {
                string name = reader.Chars(reader.Byte());
                reader.Byte();
                object value = reader.Value();
                if (index == 0) statement = Convert.ToString(value);
                else if (index > 1) parameters[name] = value;
            }
            m_Engine.Execute(statement, parameters, writer, true);
        }

        private void SendPackets(byte[] tokens, ushort? sid)
        {
            int max = (sid == null && m_Engine == null ? 4096 : m_PacketSize) - 8;
            int offset = 0;
            do
            {
                int length = Math.Min(max, tokens.Length - offset);
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = offset + length >= tokens.Length ? Eom : (byte)0;
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), 0x33);
                packet[6] = ++m_PacketId;
                Array.Copy(tokens, offset, packet, 8, length);
                if (sid == null) m_Stream.Write(packet);
                else SendSmp(sid.Value, m_Sessions[sid.Value], 0x08, packet);
                offset += length;
            } while (offset < tokens.Length);
            m_Stream.Flush();
        }

        private void SendSmp(ushort sid, MarsState session, byte flags, byte[] packet)
        {
            byte[] frame = new byte[16 + packet.Length];
            frame[0] = 0x53;
            frame[1] = flags;
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(2), sid);
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(4), (uint)frame.Length);
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(8), flags == 0x08 ? ++session.SendSeq : session.SendSeq);
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(12), session.ReceivedSeq + 4);
            packet.CopyTo(frame, 16);
            m_Stream.Write(frame);
            if (flags != 0x08) m_Stream.Flush();
        }
    }

    /// <summary>Reads the parameters of an RPC request (MS-TDS 2.2.6.6).</summary>
    public sealed class TdsReader
    {
        private readonly byte[] m_Data;
        private int m_Pos;

        public TdsReader(byte[] data, int offset) { m_Data = data; m_Pos = offset; }
        public bool End => m_Pos >= m_Data.Length;
        public byte Byte() => m_Data[m_Pos++];
        public int UShort() { int v = BinaryPrimitives.ReadUInt16LittleEndian(m_Data.AsSpan(m_Pos)); m_Pos += 2; return v; }
        private int Int() { int v = BinaryPrimitives.ReadInt32LittleEndian(m_Data.AsSpan(m_Pos)); m_Pos += 4; return v; }
        private byte[] Take(int n) { byte[] b = m_Data.AsSpan(m_Pos, n).ToArray(); m_Pos += n; return b; }
        public string Chars(int count) => Encoding.Unicode.GetString(Take(count * 2));

        /// <summary>TYPE_INFO followed by the value.</summary>
        public object Value()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0) return null;
                        byte[] b = Take(length);
                        if (type == 0x26) return length switch { 1 => (long)b[0], 2 => BinaryPrimitives.ReadInt16LittleEndian(b), 4 => BinaryPrimitives.ReadInt32LittleEndian(b), _ => BinaryPrimitives.ReadInt64LittleEndian(b) };
                        if (type == 0x68) return b[0] != 0 ? 1L : 0L;
                        if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                        if (type == 0x24) return new Guid(b).ToString().ToUpperInvariant();
                        if (length == 4) return Date(new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(b)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(2))));
                        return Date(new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(b)).AddTicks(BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(4)) * TimeSpan.TicksPerSecond / 300));
                    }
                case 0x28: case 0x2A:
                    {
                        int scale = type == 0x2A ? Byte() : 0;
                        int length = Byte();
                        if (length == 0) return null;
                        byte[] b = Take(length);
                        int timeLength = length - 3;
                        long time = 0;
                        for (int i = timeLength - 1; i >= 0; i--) time = (time << 8) | b[i];
                        int days = b[timeLength] | (b[timeLength + 1] << 8) | (b[timeLength + 2] << 16);
                        return Date(new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale)));
                    }
                case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                    {
                        int max = UShort();
                        Take(5);
                        bool unicode = type == 0xE7 || type == 0xEF;
                        byte[] bytes;
                        if (max == 0xFFFF)
                        {
                            long total = BinaryPrimitives.ReadInt64LittleEndian(m_Data.AsSpan(m_Pos));
                            m_Pos += 8;
                            if (total == -1) return null;
                            var all = new MemoryStream();
                            for (int chunk = Int(); chunk != 0; chunk = Int()) all.Write(Take(chunk));
                            bytes = all.ToArray();
                        }
                        else
                        {
                            int length = UShort();
                            if (length == 0xFFFF) return null;
                            bytes = Take(length);
                        }
                        return unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                    }
                case 0x63: case 0x23:
                    {
                        Int();
                        Take(5);
                        int length = Int();
                        if (length == -1) return null;
                        byte[] bytes = Take(length);
                        return type == 0x63 ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                    }
                default:
                    throw new NotSupportedException("The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        private static string Date(DateTime d) => d.ToString(TSql.DateFormat, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>During the TLS handshake, TLS records travel inside TDS PRELOGIN packets; afterwards they pass through.</summary>
    public sealed class TlsOverTds : Stream
    {
        private readonly Stream m_Inner;
        private int m_Left;
        public bool Passthrough;

        public TlsOverTds(Stream inner) { m_Inner = inner; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (Passthrough) return m_Inner.Read(buffer, offset, count);
            if (m_Left == 0)
            {
                byte[] header = new byte[8];
                m_Inner.ReadExactly(header);
                m_Left = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8;
            }
            int read = m_Inner.Read(buffer, offset, Math.Min(count, m_Left));
            m_Left -= read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (Passthrough) { m_Inner.Write(buffer, offset, count); return; }
            while (count > 0)
            {
                int length = Math.Min(count, 4096 - 8);
                byte[] packet = new byte[length + 8];
                packet[0] = 0x12;
                packet[1] = 0x01;
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                Array.Copy(buffer, offset, packet, 8, length);
                m_Inner.Write(packet);
                offset += length;
                count -= length;
            }
        }

        public override void Flush() => m_Inner.Flush();
        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
