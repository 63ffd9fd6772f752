// Stand-in for Microsoft SQL Server, which can't be had here: a TDS 7.4 server on loopback that System.Data.SqlClient
// talks to unchanged (Encrypt=false). It answers the pre-login without encryption (NOT_SUP), takes a SQL login (the
// login's user and password open its PostgreSQL database: a refused login is error 18456, an unreachable database
// 4060), then runs SQL batches and sp_executesql calls (int and nvarchar parameters, bound by their @name) in that one
// database of the local PostgreSQL server. Result sets go back as int, bit, datetime and nvarchar(max) columns (other
// PostgreSQL types as their text); PostgreSQL errors come back as ERROR tokens. One instance per port, so per server.
// Run: dotnet run --project stubs/SqlServerStandIn -- <port>=<PostgreSQL connection string> [...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed class SqlServerStandIn : IDisposable
    {
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

        private readonly TcpListener _listener;
        private readonly string _postgresConnectionString;

        public SqlServerStandIn(string postgresConnectionString, int port = 0)
        {
            _postgresConnectionString = postgresConnectionString;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptAsync();
        }

        public int Port { get; }

        public static async Task Main(string[] args)
        {
            foreach (var arg in args)
            {
                var separator = arg.IndexOf('=');
                var server = new SqlServerStandIn(arg.Substring(separator + 1), int.Parse(arg.Substring(0, separator)));
                Console.WriteLine($"SQL Server stand-in on localhost,{server.Port}");
            }

            await Task.Delay(Timeout.Infinite);
        }

        public void Dispose() => _listener.Stop();

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            NpgsqlConnection database = null;
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        var (type, data) = await ReadMessageAsync(stream);
                        if (data == null)
                        {
                            break;
                        }

                        var response = new BinaryWriter(new MemoryStream());
                        switch (type)
                        {
                            case 0x12:
                                WritePreLogin(response);
                                break;
                            case 0x10:
                                database = await LoginAsync(data, response);
                                break;
                            case 0x01:
                                await RunAsync(database, Text(data, AllHeadersLength(data), data.Length - AllHeadersLength(data)), new List<(string, object)>(), false, response);
                                break;
                            case 0x03:
                                await RunProcedureAsync(database, data, response);
                                break;
                            // An attention (cancel) message also lands here and gets an error
                            // instead of an acknowledged cancel, unlike SQL Server, which stops
                            // the running request and confirms the attention.
                            default:
                                WriteError(response, 4002, 16, $"The TDS message type 0x{type:X2} is not supported by the stand-in.");
                                WriteDone(response, 0xFD, 0x0002, 0);
                                break;
                        }

                        await SendAsync(stream, ((MemoryStream)response.BaseStream).ToArray());
                        if (type == 0x10 && database == null)
                        {
                            break;
                        }
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    database?.Dispose();
                }
            }
        }

        private static async Task<(byte, byte[])> ReadMessageAsync(Stream stream)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            byte type = 0;
            do
            {
                if (!await ReadExactlyAsync(stream, header))
                {
                    return (0, null);
                }

                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!await ReadExactlyAsync(stream, body))
                {
                    return (0, null);
                }

                message.Write(body);
            }
            while ((header[1] & 0x01) == 0);

            return (type, message.ToArray());
        }

        private static async Task<bool> ReadExactlyAsync(Stream stream, byte[] buffer)
        {
            try
            {
                await stream.ReadExactlyAsync(buffer);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        private static async Task SendAsync(Stream stream, byte[] payload)
        {
            var packetId = 1;
            var offset = 0;
            do
            {
                var length = Math.Min(PacketSize - 8, payload.Length - offset);
                var last = offset + length == payload.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = (byte)packetId++;
                Array.Copy(payload, offset, packet, 8, length);
                await stream.WriteAsync(packet);
                offset += length;
            }
            while (offset < payload.Length);
        }

        private static void WritePreLogin(BinaryWriter writer)
        {
            // Options VERSION, ENCRYPTION (NOT_SUP), INSTOPT and MARS, each as token, big-endian offset and length.
            var options = new (byte Token, byte[] Data)[] { (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (0x01, new byte[] { 2 }), (0x02, new byte[] { 0 }), (0x04, new byte[] { 0 }) };
            var offset = options.Length * 5 + 1;
            foreach (var (token, data) in options)
            {
                writer.Write(new[] { token, (byte)(offset >> 8), (byte)offset, (byte)(data.Length >> 8), (byte)data.Length });
                offset += data.Length;
            }

            writer.Write((byte)0xFF);
            foreach (var (_, data) in options)
            {
                writer.Write(data);
            }
        }

        private async Task<NpgsqlConnection> LoginAsync(byte[] data, BinaryWriter writer)
        {
            string Field(int at) => Text(data, BitConverter.ToUInt16(data, at), BitConverter.ToUInt16(data, at + 2) * 2);

            var password = new byte[BitConverter.ToUInt16(data, 46) * 2];
            for (var i = 0; i < password.Length; i++)
            {
                var value = data[BitConverter.ToUInt16(data, 44) + i] ^ 0xA5;
                password[i] = (byte)((value << 4) | (value >> 4));
            }

            // Only the user name and password are read from the login record; the database and
            // packet size it asks for are ignored, so the session always opens the database of the
            // PostgreSQL connection string and reports a fixed packet size, whereas SQL Server
            // honours a requested database.
            var builder = new NpgsqlConnectionStringBuilder(_postgresConnectionString)
            {
                Username = Field(40),
                Password = Encoding.Unicode.GetString(password)
            };
            var connection = new NpgsqlConnection(builder.ToString());
            try
            {
                await connection.OpenAsync();
            }
            catch (Exception ex)
            {
                await connection.DisposeAsync();
                var refused = ex is PostgresException postgres && postgres.SqlState.StartsWith("28");
                WriteError(writer, refused ? 18456 : 4060, (byte)(refused ? 14 : 11), refused ? $"Login failed for user '{builder.Username}'." : $"Cannot open database \"{builder.Database}\" requested by the login. {ex.Message}");
                WriteDone(writer, 0xFD, 0x0002, 0);
                return null;
            }

            WriteEnvChange(writer, 1, builder.Database);
            WriteToken(writer, 0xE3, token =>
            {
                token.Write((byte)7);
                token.Write((byte)Collation.Length);
                token.Write(Collation);
                token.Write((byte)0);
            });
            WriteEnvChange(writer, 2, "us_english");
            WriteEnvChange(writer, 4, PacketSize.ToString(CultureInfo.InvariantCulture));
            WriteToken(writer, 0xAD, token =>
            {
                token.Write((byte)1);
                token.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                WriteBVarChar(token, "Microsoft SQL Server");
                token.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            WriteDone(writer, 0xFD, 0, 0);
            return connection;
        }

        private static async Task RunProcedureAsync(NpgsqlConnection database, byte[] data, BinaryWriter writer)
        {
            var at = AllHeadersLength(data);
            var nameLength = BitConverter.ToUInt16(data, at);
            var procedure = nameLength == 0xFFFF ? (BitConverter.ToUInt16(data, at + 2) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(data, at + 2)) : Text(data, at + 2, nameLength * 2);
            at += (nameLength == 0xFFFF ? 4 : 2 + nameLength * 2) + 2;

            var parameters = new List<(string, object)>();
            try
            {
                while (at < data.Length)
                {
                    var name = Text(data, at + 1, data[at] * 2);
                    at += 2 + data[at] * 2;
                    parameters.Add((name, ReadValue(data, ref at)));
                }

                // Only sp_executesql runs here; any other procedure, even one SQL Server has built
                // in, gets error 2812 as if it did not exist.
                if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count < 1)
                {
                    throw new NotSupportedException($"Could not find stored procedure '{procedure}'.");
                }
            }
            catch (NotSupportedException ex)
            {
                WriteError(writer, 2812, 16, ex.Message);
                WriteDone(writer, 0xFE, 0x0002, 0);
                return;
            }

            // The second sp_executesql argument, the parameter declarations, is dropped, so each
            // value keeps the type it was sent with, where SQL Server converts arguments to the
            // declared types.
            await RunAsync(database, (string)parameters[0].Item2, parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2)), true, writer);
        }

        private static object ReadValue(byte[] data, ref int at)
        {
            var type = data[at++];
            switch (type)
            {
                case 0x26 when data[at + 1] == 0:
                    at += 2;
                    return DBNull.Value;
                case 0x26 when data[at + 1] == 4:
                    at += 6;
                    return BitConverter.ToInt32(data, at - 4);
                case 0xE7 when BitConverter.ToUInt16(data, at) != 0xFFFF:
                    var length = BitConverter.ToUInt16(data, at + 7);
                    at += 9 + (length == 0xFFFF ? 0 : length);
                    return length == 0xFFFF ? DBNull.Value : Text(data, at - length, length);
                default:
                    throw new NotSupportedException($"The parameter type 0x{type:X2} is not supported by the stand-in.");
            }
        }

        private static async Task RunAsync(NpgsqlConnection database, string sql, List<(string Name, object Value)> parameters, bool procedure, BinaryWriter writer)
        {
            var status = (ushort)0;
            try
            {
                if (database == null)
                {
                    throw new InvalidOperationException("The connection is not logged in.");
                }

                await using var command = new NpgsqlCommand(sql, database);
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name.TrimStart('@'), value);
                }

                await using var reader = await command.ExecuteReaderAsync();
                do
                {
                    var rows = 0L;
                    if (reader.FieldCount > 0)
                    {
                        var types = WriteColumns(reader, writer);
                        while (await reader.ReadAsync())
                        {
                            WriteRow(reader, types, writer);
                            rows++;
                        }
                    }

                    WriteDone(writer, (byte)(procedure ? 0xFF : 0xFD), 0x0011, reader.FieldCount > 0 ? rows : Math.Max(0, reader.RecordsAffected));
                }
                while (await reader.NextResultAsync());
            }
            catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException || ex is NotSupportedException)
            {
                // Every PostgreSQL error is numbered 50000 and every other failure 4002, where SQL
                // Server gives each kind of error its own number.
                WriteError(writer, ex is PostgresException ? 50000 : 4002, 16, ex.Message);
                status = 0x0002;
            }

            if (procedure)
            {
                writer.Write((byte)0x79);
                writer.Write(status == 0 ? 0 : -6);
            }

            WriteDone(writer, (byte)(procedure ? 0xFE : 0xFD), status, 0);
        }

        private static Type[] WriteColumns(NpgsqlDataReader reader, BinaryWriter writer)
        {
            var types = new Type[reader.FieldCount];
            writer.Write((byte)0x81);
            writer.Write((ushort)types.Length);
            for (var i = 0; i < types.Length; i++)
            {
                types[i] = reader.GetFieldType(i);
                writer.Write(0u);
                // Every column is flagged nullable with user type 0, even a column declared NOT
                // NULL, unlike SQL Server, which reports each column's real nullability.
                writer.Write((ushort)0x0001);
                if (types[i] == typeof(int))
                {
                    writer.Write(new byte[] { 0x26, 4 });
                }
                else if (types[i] == typeof(bool))
                {
                    writer.Write(new byte[] { 0x68, 1 });
                }
                else if (types[i] == typeof(DateTime))
                {
                    writer.Write(new byte[] { 0x6F, 8 });
                }
                else
                {
                    types[i] = typeof(string);
                    writer.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                    writer.Write(Collation);
                }

                WriteBVarChar(writer, reader.GetName(i));
            }

            return types;
        }

        private static void WriteRow(NpgsqlDataReader reader, Type[] types, BinaryWriter writer)
        {
            writer.Write((byte)0xD1);
            for (var i = 0; i < types.Length; i++)
            {
                var value = reader.GetValue(i);
                if (types[i] == typeof(string))
                {
                    // nvarchar(max) as PLP: total length, one chunk, terminator.
                    if (value is DBNull)
                    {
                        writer.Write(ulong.MaxValue);
                        continue;
                    }

                    var bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    writer.Write((long)bytes.Length);
                    if (bytes.Length > 0)
                    {
                        writer.Write(bytes.Length);
                        writer.Write(bytes);
                    }

                    writer.Write(0);
                }
                else if (value is DBNull)
                {
                    writer.Write((byte)0);
                }
                else if (value is bool flag)
                {
                    writer.Write(new byte[] { 1, (byte)(flag ? 1 : 0) });
                }
                else if (value is DateTime date)
                {
                    var days = (date.Date - BaseDate).Days;
                    var ticks = (int)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    writer.Write((byte)8);
                    writer.Write(ticks == 300 * 86400 ? days + 1 : days);
                    writer.Write(ticks == 300 * 86400 ? 0 : ticks);
                }
                else
                {
                    writer.Write((byte)4);
                    writer.Write((int)value);
                }
            }
        }

        private static void WriteEnvChange(BinaryWriter writer, byte type, string value) => WriteToken(writer, 0xE3, token =>
        {
            token.Write(type);
            WriteBVarChar(token, value);
            WriteBVarChar(token, "");
        });

        private static void WriteError(BinaryWriter writer, int number, byte severity, string message) => WriteToken(writer, 0xAA, token =>
        {
            token.Write(number);
            token.Write((byte)1);
            token.Write(severity);
            token.Write((ushort)message.Length);
            token.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(token, "SqlServerStandIn");
            WriteBVarChar(token, "");
            token.Write(1);
        });

        private static void WriteDone(BinaryWriter writer, byte token, ushort status, long rows)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)(rows > 0 ? 0xC1 : 0));
            writer.Write(rows);
        }

        private static void WriteToken(BinaryWriter writer, byte type, Action<BinaryWriter> write)
        {
            var token = new BinaryWriter(new MemoryStream());
            write(token);
            var bytes = ((MemoryStream)token.BaseStream).ToArray();
            writer.Write(type);
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        private static void WriteBVarChar(BinaryWriter writer, string value)
        {
            writer.Write((byte)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }

        private static int AllHeadersLength(byte[] data) => BitConverter.ToInt32(data, 0);

        private static string Text(byte[] data, int offset, int length) => Encoding.Unicode.GetString(data, offset, length);
    }
}
