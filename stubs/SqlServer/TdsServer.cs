// Stand-in for SQL Server: a TDS 7.4 listener on loopback, enough for System.Data.SqlClient with
// Encrypt=false. Packet headers are big-endian, token data little-endian.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SqlServer
{
    public class TdsServer : IDisposable
    {
        private const byte Batch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const ushort ExecuteSqlProcId = 10;
        /// <summary>SQL_Latin1_General_CP1_CI_AS: LCID 1033 with its flags, then the sort id.</summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly Catalog catalog;
        private TcpListener listener;
        private int nextSpid = 51;

        public TdsServer(string dataFolder, IEnumerable<string> databases)
        {
            catalog = new Catalog(dataFolder, databases);
        }

        /// <summary>Listens on loopback; port 0 takes a free one.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var thread = new Thread(() => Serve(client)) { IsBackground = true };
                thread.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            int spid = Interlocked.Increment(ref nextSpid);
            int packetSize = 4096;
            Session session = null;
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte type;
                        byte status;
                        byte[] message = ReadMessage(stream, out type, out status);
                        if (message == null)
                        {
                            return;
                        }
                        var reply = new TokenWriter();
                        if (type == PreLogin)
                        {
                            WritePreLogin(reply);
                        }
                        else if (type == Login7)
                        {
                            session = Login(message, reply, ref packetSize);
                        }
                        else if (type == Attention)
                        {
                            // SQL Server stops the running request when an attention arrives. Here
                            // each request has run to completion before the next message is read,
                            // so the attention only gets its acknowledging DONE.
                            reply.Done(0xFD, DoneAttention, 0, 0);
                        }
                        else if (session != null && (type == Batch || type == Rpc))
                        {
                            if ((status & 0x08) != 0)
                            {
                                session.Reset();
                                reply.EnvChange(18, new byte[0], new byte[0]);
                            }
                            if (type == Batch)
                            {
                                RunBatch(session, message, reply);
                            }
                            else
                            {
                                RunRpc(session, message, reply);
                            }
                        }
                        else
                        {
                            return;
                        }
                        WriteMessage(stream, reply.ToArray(), packetSize, spid);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    session?.Dispose();
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type, out byte status)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            status = 0;
            bool first = true;
            while (true)
            {
                if (!ReadFully(stream, header, 8))
                {
                    return null;
                }
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadFully(stream, body, body.Length))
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

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>Splits a reply into packets no longer than the negotiated packet size.</summary>
        private static void WriteMessage(Stream stream, byte[] data, int packetSize, int spid)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                int length = chunk + 8;
                var packet = new byte[length];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(length >> 8);
                packet[3] = (byte)length;
                packet[4] = (byte)(spid >> 8);
                packet[5] = (byte)spid;
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, chunk);
                stream.Write(packet, 0, length);
                offset += chunk;
            } while (offset < data.Length);
            stream.Flush();
        }

        /// <summary>
        /// PRELOGIN answer: version, encryption not supported, no instance error, no thread id,
        /// no MARS. Option offsets and lengths are big-endian.
        /// </summary>
        private static void WritePreLogin(TokenWriter reply)
        {
            // This stub always answers that encryption is not supported, where SQL Server can
            // encrypt the connection. A client that requires encryption therefore cannot connect.
            byte[][] options =
            {
                new byte[] { 15, 0, 0x07, 0xD0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[0],
                new byte[] { 0x00 }
            };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                reply.Bytes((byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length);
                offset += options[i].Length;
            }
            reply.Bytes(0xFF);
            foreach (byte[] option in options)
            {
                reply.Bytes(option);
            }
        }

        /// <summary>
        /// LOGIN7: any user and password; the database that the login names must exist. The answer
        /// sets the database, the collation and the packet size, and acknowledges TDS 7.4.
        /// </summary>
        private Session Login(byte[] login, TokenWriter reply, ref int packetSize)
        {
            // Any login name and password are accepted in this stub. SQL Server checks them and
            // refuses a bad login with error 18456.
            int requested = BitConverter.ToInt32(login, 8);
            string database = LoginString(login, 68);
            if (database.Length == 0)
            {
                database = "master";
            }
            Session session;
            try
            {
                session = new Session(catalog, database);
            }
            catch (SqlError)
            {
                reply.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                reply.Done(0xFD, DoneError, 0, 0);
                return null;
            }
            reply.EnvChange(1, Ucs2WithLength(session.Database), Ucs2WithLength("master"));
            reply.EnvChange(7, Collation, new byte[0]);
            var ack = new TokenWriter();
            ack.Bytes(1, 0x74, 0x00, 0x00, 0x04);
            ack.BVarchar("Microsoft SQL Server");
            ack.Bytes(15, 0, 0x07, 0xD0);
            reply.Bytes(0xAD);
            reply.UShort(ack.Length);
            reply.Bytes(ack.ToArray());
            if (requested >= 512 && requested <= 32767)
            {
                reply.EnvChange(4, Ucs2WithLength(requested.ToString()), Ucs2WithLength(packetSize.ToString()));
                packetSize = requested;
            }
            reply.Done(0xFD, 0, 0, 0);
            return session;
        }

        private static string LoginString(byte[] login, int at)
        {
            int offset = BitConverter.ToUInt16(login, at);
            int length = BitConverter.ToUInt16(login, at + 2);
            return Encoding.Unicode.GetString(login, offset, length * 2);
        }

        private static byte[] Ucs2WithLength(string value)
        {
            return new[] { (byte)value.Length }.Concat(Encoding.Unicode.GetBytes(value)).ToArray();
        }

        private static int SkipAllHeaders(byte[] message)
        {
            return (int)BitConverter.ToUInt32(message, 0);
        }

        private void RunBatch(Session session, byte[] message, TokenWriter reply)
        {
            int start = SkipAllHeaders(message);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            string database = session.Database;
            try
            {
                WriteResults(session.ExecuteBatch(sql), reply, 0xFD);
                reply.Done(0xFD, 0, 0, 0);
            }
            catch (Exception e)
            {
                WriteError(e, reply, 0xFD);
            }
            WriteDatabaseChange(session, database, reply);
        }

        /// <summary>
        /// An RPC: a stored procedure by name, or sp_executesql (statement, declarations, then
        /// the parameters). Only the first RPC of a request is run.
        /// </summary>
        private void RunRpc(Session session, byte[] message, TokenWriter reply)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            reader.BaseStream.Position = SkipAllHeaders(message);
            ushort nameLength = reader.ReadUInt16();
            string name;
            if (nameLength == 0xFFFF)
            {
                // Any procedure id other than sp_executesql's gives an empty name here and fails
                // with error 2812. SQL Server runs all of its system procedures by id, for example
                // sp_prepare and sp_execute.
                name = reader.ReadUInt16() == ExecuteSqlProcId ? "sp_executesql" : "";
            }
            else
            {
                name = Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
            }
            reader.ReadUInt16();
            try
            {
                var parameters = new List<KeyValuePair<string, object>>();
                while (reader.BaseStream.Position < message.Length && message[reader.BaseStream.Position] < 0x80)
                {
                    string parameterName = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                    reader.ReadByte();
                    parameters.Add(new KeyValuePair<string, object>(parameterName, ReadValue(reader)));
                }
                List<StatementResult> results;
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    results = session.ExecuteStatements((string)parameters[0].Value,
                        parameters.Skip(2).ToDictionary(p => p.Key, p => p.Value));
                }
                else
                {
                    results = session.ExecuteProcedure(name, parameters.ToDictionary(p => p.Key, p => p.Value));
                }
                WriteResults(results, reply, 0xFF);
                reply.Bytes(0x79);
                // The return status is always 0 and no output parameter values are sent. SQL
                // Server reports the procedure's RETURN value and the values of its OUTPUT
                // parameters.
                reply.Int(0);
                reply.Done(0xFE, 0, 0, 0);
            }
            catch (Exception e)
            {
                WriteError(e, reply, 0xFE);
            }
        }

        /// <summary>Reads one parameter value by its TYPE_INFO, as SqlClient sends it.</summary>
        private static object ReadValue(BinaryReader reader)
        {
            // Only integer, float, money and Unicode string parameters are read. Other types that
            // SqlClient sends, such as bit, decimal or datetime, end the call with error 50000 in
            // this stub, where SQL Server accepts them.
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x6D: // FLTN
                case 0x6E: // MONEYN
                {
                    reader.ReadByte();
                    int length = reader.ReadByte();
                    if (length == 0)
                    {
                        return null;
                    }
                    if (type == 0x6D)
                    {
                        return length == 4 ? reader.ReadSingle() : reader.ReadDouble();
                    }
                    if (type == 0x6E)
                    {
                        long money = length == 4 ? reader.ReadInt32() : ((long)reader.ReadInt32() << 32) | reader.ReadUInt32();
                        return money / 10000m;
                    }
                    return length == 1 ? reader.ReadByte() : length == 2 ? reader.ReadInt16() : length == 4 ? reader.ReadInt32() : (object)reader.ReadInt64();
                }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                {
                    ushort maxLength = reader.ReadUInt16();
                    reader.ReadBytes(5);
                    if (maxLength != 0xFFFF)
                    {
                        ushort length = reader.ReadUInt16();
                        return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
                    }
                    if (reader.ReadUInt64() == ulong.MaxValue)
                    {
                        return null;
                    }
                    var text = new MemoryStream();
                    for (uint chunk = reader.ReadUInt32(); chunk != 0; chunk = reader.ReadUInt32())
                    {
                        text.Write(reader.ReadBytes((int)chunk));
                    }
                    return Encoding.Unicode.GetString(text.ToArray());
                }
                default:
                    throw new SqlError(50000, "The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        /// <summary>
        /// Each statement's result set as nvarchar columns, then its DONE (DONEINPROC inside an
        /// RPC) with its row count.
        /// </summary>
        private static void WriteResults(List<StatementResult> results, TokenWriter reply, byte done)
        {
            foreach (StatementResult result in results)
            {
                long count = result.RecordsAffected;
                if (result.Columns != null)
                {
                    reply.Bytes(0x81);
                    reply.UShort(result.Columns.Count);
                    foreach (string column in result.Columns)
                    {
                        // Every column is described as a nullable nvarchar of 8000 bytes whatever
                        // its type, so clients read all values as strings. SQL Server sends each
                        // column's own type.
                        reply.Int(0);
                        reply.UShort(0x0001);
                        reply.Bytes(0xE7);
                        reply.UShort(8000);
                        reply.Bytes(Collation);
                        reply.BVarchar(column);
                    }
                    foreach (string[] row in result.Rows)
                    {
                        reply.Bytes(0xD1);
                        foreach (string value in row)
                        {
                            if (value == null)
                            {
                                reply.UShort(0xFFFF);
                            }
                            else
                            {
                                byte[] bytes = Encoding.Unicode.GetBytes(value);
                                reply.UShort(bytes.Length);
                                reply.Bytes(bytes);
                            }
                        }
                    }
                    count = result.Rows.Count;
                }
                reply.Done(done, (ushort)(DoneMore | (count >= 0 ? DoneCount : 0)), 0, Math.Max(count, 0));
            }
        }

        private static void WriteError(Exception e, TokenWriter reply, byte done)
        {
            var error = e as SqlError ?? new SqlError(50000, e.Message);
            reply.Error(error.Number, 16, error.Message);
            reply.Done(done, DoneError, 0, 0);
        }

        private static void WriteDatabaseChange(Session session, string before, TokenWriter reply)
        {
            if (session.Database != before)
            {
                var change = new TokenWriter();
                change.EnvChange(1, Ucs2WithLength(session.Database), Ucs2WithLength(before));
                reply.Insert(change.ToArray());
            }
        }

        public void Dispose()
        {
            listener?.Stop();
        }
    }

    /// <summary>Builds a token stream; token data is little-endian.</summary>
    internal class TokenWriter
    {
        private readonly MemoryStream data = new MemoryStream();

        public int Length
        {
            get { return (int)data.Length; }
        }

        public void Bytes(params byte[] bytes)
        {
            data.Write(bytes, 0, bytes.Length);
        }

        public void UShort(int value)
        {
            Bytes(BitConverter.GetBytes((ushort)value));
        }

        public void Int(int value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        public void BVarchar(string value)
        {
            Bytes((byte)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void UsVarchar(string value)
        {
            UShort(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            bool withLength = type == 7 || type == 18;
            Bytes(0xE3);
            UShort(1 + newValue.Length + oldValue.Length + (withLength ? 2 : 0));
            Bytes(type);
            if (withLength)
            {
                Bytes((byte)newValue.Length);
            }
            Bytes(newValue);
            if (withLength)
            {
                Bytes((byte)oldValue.Length);
            }
            Bytes(oldValue);
        }

        public void Error(int number, byte severity, string message)
        {
            var body = new TokenWriter();
            body.Int(number);
            body.Bytes(1, severity);
            body.UsVarchar(message);
            body.BVarchar("localhost");
            body.BVarchar("");
            body.Int(1);
            Bytes(0xAA);
            UShort(body.Length);
            Bytes(body.ToArray());
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            Bytes(token);
            UShort(status);
            UShort(command);
            Bytes(BitConverter.GetBytes(count));
        }

        /// <summary>Puts tokens in front of what is written so far.</summary>
        public void Insert(byte[] tokens)
        {
            byte[] rest = ToArray();
            data.SetLength(0);
            Bytes(tokens);
            Bytes(rest);
        }

        public byte[] ToArray()
        {
            return data.ToArray();
        }
    }
}
