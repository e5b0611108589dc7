// Stand-in for SQL Server: a small TDS 7.4 server without TLS. LOGIN7 opens the PostgreSQL database
// named by the login with the login's user name and password; an RPC call schema.proc(@A, @B) runs
// SELECT * FROM schema.proc(a => $1, b => $2) and sends back its rows, or fills the call's output
// parameters from the first row by name (an output parameter that carries a value is passed in too);
// a PostgreSQL error goes back as an ERROR token.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Npgsql;

namespace SqlServer
{
    public static class TdsServer
    {
        public static async Task RunAsync(TcpListener listener, string pgHost, int pgPort)
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => new TdsSession(client, pgHost, pgPort).RunAsync());
            }
        }
    }

    internal class TdsSession
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Regex Identifier = new("^[A-Za-z_][A-Za-z0-9_]*$");

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly string _pgHost;
        private readonly int _pgPort;
        private int _packetSize = 4096;
        private NpgsqlConnection _pg;

        private record Param(string Name, bool Output, byte[] TypeInfo, object Value);

        public TdsSession(TcpClient client, string pgHost, int pgPort)
        {
            _client = client;
            _stream = client.GetStream();
            _pgHost = pgHost;
            _pgPort = pgPort;
        }

        public async Task RunAsync()
        {
            try
            {
                while (true)
                {
                    var (type, payload) = await ReadMessageAsync();
                    if (payload == null) break;
                    var reply = new BinaryWriter(new MemoryStream());
                    switch (type)
                    {
                        // SQL Server can negotiate TLS at this step, but this reply always reports
                        // encryption as not supported, so a client that insists on encryption
                        // cannot connect.
                        case 0x12: // PRELOGIN: version 16.0.1000, encryption NOT_SUP, no MARS
                            reply.Write(Convert.FromHexString("00001A000601002000010200210001030022000004002200" +
                                "01FF100003E80000020000"));
                            break;
                        case 0x10:
                            await LoginAsync(payload, reply);
                            break;
                        case 0x03:
                            await RpcAsync(payload, reply);
                            break;
                        // SQL Server also runs plain SQL batches and answers attention packets.
                        // Here those, like any message type other than PRELOGIN, LOGIN7 and RPC,
                        // get this error reply instead.
                        default:
                            Error(reply, "Only stored-procedure calls are supported.");
                            Done(reply, 0xFD, 0x02);
                            break;
                    }
                    await SendAsync(((MemoryStream)reply.BaseStream).ToArray());
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                _pg?.Dispose();
                _client.Dispose();
            }
        }

        private async Task<(byte, byte[])> ReadMessageAsync()
        {
            var message = new MemoryStream();
            var header = new byte[8];
            byte type = 0;
            do
            {
                if (!await ReadExactAsync(header)) return (0, null);
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!await ReadExactAsync(body)) return (0, null);
                message.Write(body);
            } while ((header[1] & 0x01) == 0);
            return (type, message.ToArray());
        }

        private async Task<bool> ReadExactAsync(byte[] buffer)
        {
            try
            {
                await _stream.ReadExactlyAsync(buffer);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        private async Task SendAsync(byte[] data)
        {
            int chunk = _packetSize - 8;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += chunk)
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                await _stream.WriteAsync(packet);
            }
        }

        private async Task LoginAsync(byte[] p, BinaryWriter reply)
        {
            string Text(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
            var password = new byte[BitConverter.ToUInt16(p, 46) * 2];
            for (int i = 0; i < password.Length; i++)
            {
                int b = p[BitConverter.ToUInt16(p, 44) + i] ^ 0xA5;
                password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
            }
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = _pgHost,
                Port = _pgPort,
                Database = Text(68),
                Username = Text(40),
                Password = Encoding.Unicode.GetString(password),
            };
            try
            {
                _pg = new NpgsqlConnection(builder.ConnectionString);
                await _pg.OpenAsync();
            }
            catch (Exception ex) when (ex is NpgsqlException || ex is ArgumentException)
            {
                // A failed login gets error 50000 carrying the PostgreSQL message, where SQL
                // Server sends error 18456.
                _pg = null;
                Error(reply, "Login failed: " + ex.Message);
                Done(reply, 0xFD, 0x02);
                return;
            }
            int requested = BitConverter.ToInt32(p, 8);
            reply.Write(Convert.FromHexString("E30800070509" + "04D0003400")); // collation
            var ack = Token(reply, 0xAD);
            ack.Write((byte)0x01);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(ack, "SqlServer stand-in");
            ack.Write(new byte[] { 0x10, 0x00, 0x03, 0xE8 });
            EndToken(reply, ack);
            var size = Token(reply, 0xE3);
            size.Write((byte)0x04);
            BVarChar(size, requested.ToString());
            BVarChar(size, _packetSize.ToString());
            EndToken(reply, size);
            Done(reply, 0xFD, 0);
            _packetSize = requested;
        }

        private async Task RpcAsync(byte[] p, BinaryWriter reply)
        {
            int pos = BitConverter.ToInt32(p, 0);
            // Only procedures sent by name are handled. SQL Server also accepts a numeric
            // procedure id, which SqlClient uses for sp_executesql.
            int nameLength = BitConverter.ToUInt16(p, pos);
            string proc = Encoding.Unicode.GetString(p, pos + 2, nameLength * 2);
            pos += 2 + nameLength * 2 + 2;
            var parameters = new List<Param>();
            while (pos < p.Length)
            {
                string name = Encoding.Unicode.GetString(p, pos + 1, p[pos] * 2);
                pos += 1 + p[pos] * 2;
                byte status = p[pos++];
                int typeStart = pos;
                object value = ReadValue(p, ref pos, out int typeEnd);
                bool output = (status & 0x01) != 0;
                if (output || (status & 0x02) == 0)
                    parameters.Add(new Param(name, output, p[typeStart..typeEnd], value));
            }

            var parts = proc.Split('.');
            var inputs = parameters.Where(x => !x.Output || x.Value != null).ToList();
            string schema = parts.Length > 1 ? parts[^2] : "dbo";
            var names = inputs.Select(x => x.Name.TrimStart('@')).Append(schema).Append(parts[^1]);
            if (_pg == null || !names.All(Identifier.IsMatch))
            {
                Error(reply, $"Cannot call {proc}.");
                Done(reply, 0xFE, 0x02);
                return;
            }
            string sql = $"SELECT * FROM {schema}.{parts[^1]}(" +
                string.Join(", ", inputs.Select((x, i) => $"{x.Name.TrimStart('@')} => ${i + 1}")) + ")";

            var columns = new List<(string Name, Type Type)>();
            var rows = new List<object[]>();
            try
            {
                using var command = new NpgsqlCommand(sql, _pg);
                foreach (var input in inputs)
                    command.Parameters.Add(new NpgsqlParameter { Value = input.Value ?? DBNull.Value });
                using var reader = await command.ExecuteReaderAsync();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.GetDataTypeName(i) != "void")
                        columns.Add((reader.GetName(i), reader.GetFieldType(i)));
                }
                while (columns.Count > 0 && await reader.ReadAsync())
                {
                    var row = new object[columns.Count];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
            }
            catch (NpgsqlException ex)
            {
                Error(reply, ex is PostgresException pe ? pe.MessageText : ex.Message);
                Done(reply, 0xFE, 0x02);
                return;
            }

            var outputs = parameters.Where(x => x.Output).ToList();
            // When the call has output parameters, the rows are used only to fill those outputs
            // and are not sent as a result set; SQL Server returns both.
            if (outputs.Count == 0 && columns.Count > 0)
            {
                WriteResultSet(reply, columns, rows);
                reply.Write(Convert.FromHexString("FF1100C100"));
                reply.Write((long)rows.Count);
            }
            // The return status is always 0, where SQL Server sends the value of the procedure's
            // RETURN.
            reply.Write((byte)0x79);
            reply.Write(0);
            foreach (var output in outputs)
            {
                int column = columns.FindIndex(c => string.Equals(c.Name, output.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                object value = rows.Count > 0 && column >= 0 ? rows[0][column] : null;
                reply.Write((byte)0xAC);
                reply.Write((ushort)parameters.IndexOf(output));
                BVarChar(reply, output.Name);
                reply.Write((byte)0x01);
                reply.Write(0);
                reply.Write((ushort)0x0001);
                reply.Write(output.TypeInfo);
                WriteOutputValue(reply, output.TypeInfo, value);
            }
            Done(reply, 0xFE, 0);
        }

        /// <summary>
        /// Reads one parameter's TYPE_INFO and value; typeEnd is where the TYPE_INFO ends.
        /// </summary>
        private static object ReadValue(byte[] p, ref int pos, out int typeEnd)
        {
            byte type = p[pos++];
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x24: // GUIDN
                case 0x6F: // DATETIMN
                {
                    pos++;
                    typeEnd = pos;
                    int length = p[pos++];
                    var data = p[pos..(pos + length)];
                    pos += length;
                    if (length == 0) return null;
                    return type switch
                    {
                        0x26 => BitConverter.ToInt32(data),
                        0x68 => data[0] != 0,
                        0x24 => new Guid(data),
                        _ => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data)).AddTicks(BitConverter.ToUInt32(data, 4) * TimeSpan.TicksPerSecond / 300),
                    };
                }
                case 0x6C: // NUMERICN
                case 0x6A: // DECIMALN
                {
                    byte precision = p[pos + 1], scale = p[pos + 2];
                    pos += 3;
                    typeEnd = pos;
                    int length = p[pos++];
                    if (length == 0) return null;
                    var magnitude = new byte[16];
                    Array.Copy(p, pos + 1, magnitude, 0, length - 1);
                    var ints = Enumerable.Range(0, 4).Select(i => BitConverter.ToInt32(magnitude, i * 4)).ToArray();
                    var value = new SqlDecimal(precision, scale, p[pos] == 1, ints).Value;
                    pos += length;
                    return value;
                }
                case 0xE7: // NVARCHAR
                case 0xA5: // BIGVARBINARY
                case 0xAD: // BIGBINARY
                {
                    int maxLength = BitConverter.ToUInt16(p, pos);
                    pos += type == 0xE7 ? 7 : 2;
                    typeEnd = pos;
                    byte[] data;
                    if (maxLength == 0xFFFF)
                    {
                        data = ReadPlp(p, ref pos);
                    }
                    else
                    {
                        int length = BitConverter.ToUInt16(p, pos);
                        pos += 2;
                        data = length == 0xFFFF ? null : p[pos..(pos + length)];
                        if (data != null) pos += length;
                    }
                    if (data == null || type != 0xE7) return data;
                    return Encoding.Unicode.GetString(data);
                }
                default:
                    // SQL Server accepts many more parameter types; any type not handled above
                    // throws NotSupportedException here.
                    throw new NotSupportedException($"TDS type 0x{type:X2}");
            }
        }

        private static byte[] ReadPlp(byte[] p, ref int pos)
        {
            ulong total = BitConverter.ToUInt64(p, pos);
            pos += 8;
            if (total == ulong.MaxValue) return null;
            var data = new MemoryStream();
            for (int length; (length = BitConverter.ToInt32(p, pos)) != 0; pos += length)
            {
                pos += 4;
                data.Write(p, pos, length);
            }
            pos += 4;
            return data.ToArray();
        }

        private static void WriteOutputValue(BinaryWriter w, byte[] typeInfo, object value)
        {
            switch (typeInfo[0])
            {
                case 0x26:
                    if (value == null) w.Write((byte)0);
                    else { w.Write((byte)4); w.Write(Convert.ToInt32(value)); }
                    break;
                case 0x24:
                    if (value == null) w.Write((byte)0);
                    else { w.Write((byte)16); w.Write(((Guid)value).ToByteArray()); }
                    break;
                case 0xE7:
                    if (value == null) { w.Write((ushort)0xFFFF); break; }
                    string text = value.ToString();
                    text = text[..Math.Min(text.Length, BitConverter.ToUInt16(typeInfo, 1) / 2)];
                    w.Write((ushort)(text.Length * 2));
                    w.Write(Encoding.Unicode.GetBytes(text));
                    break;
                default: // BIGBINARY / BIGVARBINARY
                    if (value == null) { w.Write((ushort)0xFFFF); break; }
                    w.Write((ushort)((byte[])value).Length);
                    w.Write((byte[])value);
                    break;
            }
        }

        private static void WriteResultSet(BinaryWriter w, List<(string Name, Type Type)> columns, List<object[]> rows)
        {
            w.Write((byte)0x81);
            w.Write((ushort)columns.Count);
            var scales = new byte[columns.Count];
            for (int i = 0; i < columns.Count; i++)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                var type = columns[i].Type;
                // Column types follow the .NET type that PostgreSQL reports, not a declared SQL
                // type. Any type not listed goes out as nvarchar(max) text, and decimals go out as
                // decimal(38, s), with s the largest scale found in the rows.
                if (type == typeof(int)) w.Write(new byte[] { 0x26, 4 });
                else if (type == typeof(bool)) w.Write(new byte[] { 0x68, 1 });
                else if (type == typeof(Guid)) w.Write(new byte[] { 0x24, 16 });
                else if (type == typeof(DateTime)) w.Write(new byte[] { 0x6F, 8 });
                else if (type == typeof(byte[])) w.Write(new byte[] { 0xA5, 0xFF, 0xFF });
                else if (type == typeof(decimal))
                {
                    scales[i] = rows.Select(r => r[i] == null ? (byte)0 : ((decimal)r[i]).Scale).DefaultIfEmpty((byte)0).Max();
                    w.Write(new byte[] { 0x6A, 17, 38, scales[i] });
                }
                else { w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); }
                BVarChar(w, columns[i].Name);
            }
            foreach (var row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < columns.Count; i++)
                {
                    var type = columns[i].Type;
                    object value = row[i];
                    if (type == typeof(int) || type == typeof(bool) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(decimal))
                    {
                        if (value == null) { w.Write((byte)0); continue; }
                    }
                    else
                    {
                        byte[] data = value == null ? null : value as byte[] ?? Encoding.Unicode.GetBytes(value.ToString());
                        WritePlp(w, data);
                        continue;
                    }
                    switch (value)
                    {
                        case int n: w.Write((byte)4); w.Write(n); break;
                        case bool b: w.Write((byte)1); w.Write(b); break;
                        case Guid g: w.Write((byte)16); w.Write(g.ToByteArray()); break;
                        case DateTime d:
                            w.Write((byte)8);
                            w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
                            w.Write((uint)(d.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
                            break;
                        case decimal m:
                            var sql = SqlDecimal.ConvertToPrecScale(new SqlDecimal(m), 38, scales[i]);
                            w.Write((byte)17);
                            w.Write((byte)(sql.IsPositive ? 1 : 0));
                            foreach (int part in sql.Data) w.Write(part);
                            break;
                    }
                }
            }
        }

        private static void WritePlp(BinaryWriter w, byte[] data)
        {
            if (data == null) { w.Write(ulong.MaxValue); return; }
            w.Write((ulong)data.Length);
            if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
            w.Write(0);
        }

        private static void Error(BinaryWriter reply, string message)
        {
            var token = Token(reply, 0xAA);
            // Every error is sent as number 50000, state 1, class 16, unlike SQL Server, which
            // sends the specific error number.
            token.Write(50000);
            token.Write((byte)0x01);
            token.Write((byte)0x10);
            token.Write((ushort)message.Length);
            token.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(token, "SqlServer stand-in");
            BVarChar(token, "");
            token.Write(1);
            EndToken(reply, token);
        }

        private static void Done(BinaryWriter w, byte token, ushort status)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            // The row count in these DONE tokens is always 0, unlike SQL Server, which reports the
            // affected count.
            w.Write(0L);
        }

        private static BinaryWriter Token(BinaryWriter reply, byte token)
        {
            reply.Write(token);
            return new BinaryWriter(new MemoryStream());
        }

        private static void EndToken(BinaryWriter reply, BinaryWriter token)
        {
            var data = ((MemoryStream)token.BaseStream).ToArray();
            reply.Write((ushort)data.Length);
            reply.Write(data);
        }

        private static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
