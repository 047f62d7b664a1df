// Stand-in for Microsoft SQL Server, which cannot be had here: just enough of the TDS protocol
// (public MS-TDS specification, TDS 7.4) for Mono's SqlClient to run stored procedures.
// Usage: mono SqlServer.exe <data file> [port, 1433 by default] [ODBC connection string]
// It listens on 127.0.0.1, answers pre-login with "encryption not supported" (so the session
// stays in clear), accepts any login, runs RPC calls of the procedures in Procedures.cs with
// int, (n)varchar and datetime parameters, and answers result sets, output values and the return
// status. Transaction manager requests (begin, commit, rollback) are acknowledged and printed.
// With a connection string, each session opens its own connection to that database and hands on
// (Database.cs) SQL batches, sp_executesql and calls of any other procedure; without one, an
// unknown procedure gets SQL Server's error 2812.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var procedures = new Procedures(args[0]);
            string database = args.Length > 2 ? args[2] : null;
            // Only connections from the local machine are accepted, whereas SQL Server listens on
            // the network addresses it is configured for.
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 1433);
            listener.Start();
            Console.WriteLine("listening");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, procedures, database).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>A parameter of an RPC call, and a column of a result set.</summary>
    public class Param
    {
        public string Name;
        public byte Type;
        public bool Output;
        public object Value;
    }

    /// <summary>What a procedure gives back: result sets, output values and the return status.</summary>
    public class Result
    {
        public readonly List<KeyValuePair<string[], List<object[]>>> Tables = new List<KeyValuePair<string[], List<object[]>>>();
        public int ReturnStatus;
        public int Count = -1;
        public string Error;
    }

    class TdsSession
    {
        const byte INTN = 0x26, DATETIMN = 0x6F, NVARCHAR = 0xE7, BIGVARCHAR = 0xA7, NUMERICN = 0x6C;
        readonly TcpClient _client;
        readonly Stream _stream;
        readonly Procedures _procedures;
        readonly string _connectionString;
        Database _database;
        readonly MemoryStream _out = new MemoryStream();
        long _transaction;

        public TdsSession(TcpClient client, Procedures procedures, string connectionString)
        {
            _connectionString = connectionString;
            _client = client;
            _stream = client.GetStream();
            _procedures = procedures;
        }

        public void Run()
        {
            using (_client)
            using (_database = _connectionString == null ? null : new Database(_connectionString))
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = Receive(out type)) != null)
                    {
                        switch (type)
                        {
                            case 0x12: PreLogin(); break;
                            case 0x10: Login(); break;
                            case 0x01: Batch(new BinaryReader(new MemoryStream(message), Encoding.Unicode)); break;
                            case 0x03: Rpc(new BinaryReader(new MemoryStream(message), Encoding.Unicode)); break;
                            case 0x0E: TransactionManager(new BinaryReader(new MemoryStream(message), Encoding.Unicode)); break;
                            default: Done(0xFD, 0x0002, 0, 0); break;
                        }
                        Send();
                    }
                }
                catch (IOException) { }
            }
        }

        byte[] Receive(out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            byte status;
            do
            {
                byte[] header = ReadExactly(8);
                if (header == null) return null;
                type = header[0];
                status = header[1];
                byte[] body = ReadExactly(((header[2] << 8) | header[3]) - 8);
                if (body == null) return null;
                message.Write(body, 0, body.Length);
            } while ((status & 0x01) == 0);
            return message.ToArray();
        }

        byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = _stream.Read(buffer, read, count - read)) <= 0) return null;
            return buffer;
        }

        /// <summary>Sends what was written as a tabular result, in packets of at most 4096 bytes.</summary>
        void Send()
        {
            byte[] data = _out.ToArray();
            _out.SetLength(0);
            int offset = 0;
            byte packet = 1;
            do
            {
                // Packets are cut at 4096 bytes whatever packet size the client asked for at
                // login, and no packet-size change is announced, whereas SQL Server uses the size
                // agreed at login.
                int size = Math.Min(4088, data.Length - offset);
                bool last = offset + size == data.Length;
                var header = new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0x33, packet++, 0 };
                _stream.Write(header, 0, 8);
                _stream.Write(data, offset, size);
                offset += size;
            } while (offset < data.Length);
        }

        void Byte(int b) { _out.WriteByte((byte)b); }
        void Short(int v) { Byte(v); Byte(v >> 8); }
        void Int(int v) { Short(v); Short(v >> 16); }
        void Long(long v) { Int((int)v); Int((int)(v >> 32)); }
        void Bytes(byte[] b) { _out.Write(b, 0, b.Length); }
        void BVarchar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        void PreLogin()
        {
            // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, terminator.
            byte[] options = { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF };
            Bytes(options);
            Bytes(new byte[] { 15, 0, 0x07, 0xD0, 0, 0 });
            Bytes(new byte[] { 0x02, 0x00, 0x00 });
        }

        /// <summary>
        /// Every login is accepted without reading the login packet, so user name, password and
        /// requested database are ignored, whereas SQL Server checks credentials and refuses a bad
        /// login with error 18456.
        /// </summary>
        void Login()
        {
            EnvChange(1, "master", "");
            // Collation Latin1_General_CI_AS.
            Byte(0xE3); Short(8); Byte(7); Byte(5); Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); Byte(0);
            byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            Byte(0xAD); Short(1 + 4 + 1 + name.Length + 4); Byte(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            Byte(name.Length / 2); Bytes(name);
            Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(0xFD, 0, 0, 0);
        }

        void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3); Short(3 + 2 * (newValue.Length + oldValue.Length)); Byte(type); BVarchar(newValue); BVarchar(oldValue);
        }

        void Done(int token, int status, int command, long rows)
        {
            Byte(token); Short(status); Short(command); Long(rows);
        }

        static void SkipHeaders(BinaryReader reader)
        {
            int total = reader.ReadInt32();
            reader.BaseStream.Seek(total - 4, SeekOrigin.Current);
        }

        /// <summary>
        /// Transactions are only numbered and acknowledged, so a rollback leaves the in-memory
        /// changes of the procedures in place, whereas SQL Server undoes them.
        /// </summary>
        void TransactionManager(BinaryReader reader)
        {
            SkipHeaders(reader);
            int request = reader.ReadUInt16();
            byte[] descriptor = BitConverter.GetBytes(_transaction);
            if (request == 5)
            {
                descriptor = BitConverter.GetBytes(_transaction = Interlocked.Increment(ref Procedures.LastTransaction));
                Byte(0xE3); Short(1 + 1 + 8 + 1); Byte(8); Byte(8); Bytes(descriptor); Byte(0);
                Console.WriteLine("BEGIN TRANSACTION " + _transaction);
            }
            else
            {
                Byte(0xE3); Short(1 + 1 + 1 + 8); Byte(request == 7 ? 9 : 10); Byte(0); Byte(8); Bytes(descriptor);
                Console.WriteLine((request == 7 ? "COMMIT TRANSACTION " : "ROLLBACK TRANSACTION ") + _transaction);
                _transaction = 0;
            }
            Done(0xFD, 0, 0, 0);
        }

        void Rpc(BinaryReader reader)
        {
            SkipHeaders(reader);
            int nameLength = reader.ReadUInt16();
            string name = nameLength == 0xFFFF ? "#" + reader.ReadUInt16() : new string(reader.ReadChars(nameLength));
            reader.ReadUInt16();
            var parameters = new List<Param>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
                parameters.Add(ReadParam(reader));

            string procedure = name.Replace("dbo.", "").Trim('[', ']');
            Result result = name == "#10" && _database != null ? _database.Execute((string)parameters[0].Value, parameters.Skip(2).Select(p => p.Value))
                : _procedures.Run(procedure, parameters) ?? (_database == null ? null : _database.Call(procedure, parameters));
            if (result == null || result.Error != null)
            {
                if (result == null) Error(2812, 62, 16, "Could not find stored procedure '" + name + "'.");
                else Error(50000, 1, 16, result.Error);
                Done(0xFE, 0x0002, 0xE0, 0);
                return;
            }
            Results(result, 0xFF);
            Byte(0x79); Int(result.ReturnStatus);
            for (int i = 0; i < parameters.Count; i++)
            {
                Param p = parameters[i];
                if (!p.Output) continue;
                Byte(0xAC); Short(i); BVarchar(p.Name); Byte(1); Int(0); Short(0);
                TypeInfo(p.Type == BIGVARCHAR ? NVARCHAR : p.Type, p.Value);
                Value(p.Type == BIGVARCHAR ? NVARCHAR : p.Type, p.Value);
            }
            Done(0xFE, 0, 0xE0, 0);
        }

        void Batch(BinaryReader reader)
        {
            SkipHeaders(reader);
            string text = new string(reader.ReadChars((int)(reader.BaseStream.Length - reader.BaseStream.Position) / 2));
            // Without a connection string, a batch is refused with an error, whereas SQL Server
            // runs batches itself.
            Result result = _database == null ? new Result { Error = "No database to run the batch." } : _database.Execute(text, new object[0]);
            if (result.Error != null) Error(50000, 1, 16, result.Error);
            Results(result, 0xFD);
            Done(0xFD, result.Error != null ? 0x0002 : 0, 0, 0);
        }

        /// <summary>Writes the result sets, each closed by a DONE of the given token, then the count of changed rows.</summary>
        void Results(Result result, int token)
        {
            foreach (var table in result.Tables)
            {
                byte[] types = ColumnMetadata(table.Key, table.Value);
                foreach (object[] row in table.Value)
                {
                    Byte(0xD1);
                    for (int c = 0; c < row.Length; c++) Value(types[c], row[c]);
                }
                Done(token, 0x0011, 0xC1, table.Value.Count);
            }
            if (result.Count >= 0) Done(token, 0x0011, 0, result.Count);
        }

        void Error(int number, int state, int severity, string text)
        {
            // The server name in errors is fixed, whereas SQL Server gives its own name.
            string server = "127.0.0.1";
            Byte(0xAA); Short(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            Int(number); Byte(state); Byte(severity);
            Short(text.Length); Bytes(Encoding.Unicode.GetBytes(text));
            BVarchar(server); BVarchar(""); Int(1);
        }

        static byte TypeOf(object value)
        {
            // Only int, bigint, datetime and decimal values get a type of their own, and any other
            // value is sent as nvarchar text from Convert.ToString, whereas SQL Server sends each
            // column's real type.
            return value is int || value is long ? INTN : value is DateTime ? DATETIMN : value is decimal ? NUMERICN : NVARCHAR;
        }

        byte[] ColumnMetadata(string[] names, List<object[]> rows)
        {
            var types = new byte[names.Length];
            Byte(0x81); Short(names.Length);
            for (int c = 0; c < names.Length; c++)
            {
                // A column's type comes from its first non-null value, so a column that is null in
                // every row is declared nvarchar.
                object sample = rows.Select(r => r[c]).FirstOrDefault(v => v != null);
                types[c] = TypeOf(sample);
                Int(0); Short(0x0001);
                TypeInfo(types[c], sample);
                BVarchar(names[c]);
            }
            return types;
        }

        /// <summary>The type of a column or output value; a bigint value makes INTN 8 bytes long.</summary>
        void TypeInfo(byte type, object sample)
        {
            Byte(type);
            if (type == INTN) Byte(sample is long ? 8 : 4);
            else if (type == DATETIMN) Byte(8);
            else if (type == NUMERICN) { Byte(17); Byte(38); Byte(0); }
            else { Short(8000); Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); }
        }

        void Value(byte type, object value)
        {
            if (type == NVARCHAR)
            {
                if (value == null) { Short(0xFFFF); return; }
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                Short(text.Length); Bytes(text);
            }
            else if (value == null) Byte(0);
            else if (type == INTN && value is long) { Byte(8); Long((long)value); }
            else if (type == INTN) { Byte(4); Int(Convert.ToInt32(value)); }
            else if (type == NUMERICN)
            {
                // Numeric with scale 0: sign, then the magnitude in 16 bytes, low bytes first.
                int[] bits = decimal.GetBits(decimal.Truncate(Convert.ToDecimal(value)));
                Byte(17); Byte(bits[3] < 0 ? 0 : 1); Int(bits[0]); Int(bits[1]); Int(bits[2]); Int(0);
            }
            else
            {
                DateTime date = (DateTime)value;
                Byte(8);
                Int((date.Date - new DateTime(1900, 1, 1)).Days);
                Int((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
            }
        }

        static Param ReadParam(BinaryReader reader)
        {
            var p = new Param { Name = new string(reader.ReadChars(reader.ReadByte())) };
            p.Output = (reader.ReadByte() & 0x01) != 0;
            p.Type = reader.ReadByte();
            switch (p.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    reader.ReadByte();
                    byte length = reader.ReadByte();
                    byte[] data = reader.ReadBytes(length);
                    if (length == 0) p.Value = null;
                    else if (p.Type == 0x6F)
                        p.Value = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data, 0)).AddMilliseconds(BitConverter.ToUInt32(data, 4) / 0.3);
                    else if (p.Type == 0x26)
                        p.Value = length == 8 ? BitConverter.ToInt64(data, 0) : length == 4 ? BitConverter.ToInt32(data, 0) : length == 2 ? BitConverter.ToInt16(data, 0) : (object)(int)data[0];
                    else p.Value = data;
                    break;
                case 0x6A: case 0x6C:
                    p.Type = NUMERICN;
                    reader.ReadBytes(2);
                    byte scale = reader.ReadByte(), size = reader.ReadByte();
                    if (size == 0) break;
                    bool positive = reader.ReadByte() == 1;
                    byte[] magnitude = new byte[16];
                    reader.Read(magnitude, 0, size - 1);
                    p.Value = new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, scale);
                    break;
                case 0x63: case 0x23:
                    reader.ReadBytes(4 + 5);
                    int textLength = reader.ReadInt32();
                    if (textLength >= 0) p.Value = (p.Type == 0x63 ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(reader.ReadBytes(textLength));
                    break;
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5:
                    int max = reader.ReadUInt16();
                    if (p.Type != 0xA5) reader.ReadBytes(5);
                    byte[] bytes = max == 0xFFFF ? ReadPlp(reader) : ReadShortBytes(reader);
                    if (bytes != null)
                        p.Value = p.Type == 0xA5 ? (object)bytes : (p.Type == 0xE7 || p.Type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(bytes);
                    break;
                default:
                    // Any other parameter type ends the session: Run catches the exception and
                    // closes the connection with no error message, whereas SQL Server accepts
                    // these types.
                    throw new IOException("type " + p.Type + " not supported");
            }
            return p;
        }

        static byte[] ReadShortBytes(BinaryReader reader)
        {
            int length = reader.ReadUInt16();
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue) return null;
            var data = new MemoryStream();
            for (int chunk; (chunk = reader.ReadInt32()) > 0;)
                data.Write(reader.ReadBytes(chunk), 0, chunk);
            return data.ToArray();
        }
    }
}
