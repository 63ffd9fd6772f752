// Stand-in for Snowflake, which can't be had here: an HTTP server on loopback that the Snowflake.Data client talks to
// unchanged when its connection string says host=localhost;port=N;scheme=http. It answers the login request with a
// session token, then that session's query requests, telemetry and closing. Each query runs for real on an
// in-memory SQLite database loaded at start from a SQL file, once mapped from Snowflake SQL: a three-part name
// DB.SCHEMA.NAME names the table "DB.SCHEMA.NAME", NVL, LEN and LISTAGG become IFNULL, LENGTH and GROUP_CONCAT, LIKE is
// case-sensitive and the named bindings (:name) are bound. Results come in the JSON result format: rowtype (names and
// Snowflake types: a column takes the type declared for a loaded column of its name, else the kind of its values:
// INT... FIXED scale 0, BOOL... BOOLEAN, REAL/FLOAT/DOUBLE REAL, other TEXT) and a rowset of strings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SnowflakeStandIn
{
    public sealed class SnowflakeStandIn
    {
        private static readonly Regex SnowflakeSql = new Regex(
            @"--[^\n]*|'(?:[^']|'')*'|""[^""]*""|\b([A-Z_]\w*\.[A-Z_]\w*\.[A-Z_]\w*)\b|\b(NVL|LEN|LISTAGG)\s*\(", RegexOptions.IgnoreCase);

        private static readonly Dictionary<string, string> Functions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["NVL"] = "IFNULL(",
            ["LEN"] = "LENGTH(",
            ["LISTAGG"] = "GROUP_CONCAT("
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly SqliteConnection _database = new SqliteConnection("Data Source=:memory:");
        private readonly Dictionary<string, string> _columnTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _sessions = new HashSet<string>();
        private int _queryCount;

        public SnowflakeStandIn(string sqlFile, int port = 0)
        {
            _database.Open();
            using (var command = _database.CreateCommand())
            {
                command.CommandText = ToSqlite(File.ReadAllText(sqlFile)) + ";\nPRAGMA case_sensitive_like = ON;";
                command.ExecuteNonQuery();
                command.CommandText = "SELECT c.name, c.type FROM sqlite_schema t JOIN pragma_table_info(t.name) c WHERE t.type = 'table'";
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    _columnTypes.TryAdd(reader.GetString(0), SnowflakeType(reader.GetString(1)));
                }
            }

            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Port = port;
            _listener.Prefixes.Add($"http://localhost:{port}/");
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public int Port { get; }

        public void Stop() => _listener.Stop();

        public static async Task Main(string[] args)
        {
            var standIn = new SnowflakeStandIn(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine($"Snowflake stand-in listening on http://127.0.0.1:{standIn.Port} (ala/snowflake-host: localhost;port={standIn.Port};scheme=http)");
            await Task.Delay(-1);
        }

        private static string ToSqlite(string sql) => SnowflakeSql.Replace(sql, match =>
            match.Groups[1].Success ? $"\"{match.Groups[1].Value.ToUpperInvariant()}\""
            : match.Groups[2].Success ? Functions[match.Groups[2].Value] : match.Value);

        private static string SnowflakeType(string declaredType)
        {
            var type = declaredType.ToUpperInvariant();
            return type.Contains("BOOL") ? "BOOLEAN"
                : type.Contains("INT") ? "FIXED"
                : type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB") ? "REAL"
                : "TEXT";
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                using var reader = new StreamReader(context.Request.InputStream);
                var body = await reader.ReadToEndAsync();
                var authorization = context.Request.Headers["Authorization"] ?? "";
                var path = context.Request.Url.AbsolutePath;

                object response;
                if (path == "/session/v1/login-request")
                {
                    var token = Guid.NewGuid().ToString("N");
                    // A token stays in this set until the client deletes its session, so it never
                    // expires in this stub, whatever masterValidityInSeconds says, unlike
                    // Snowflake, whose session tokens lapse.
                    _sessions.Add($"Snowflake Token=\"{token}\"");
                    var query = context.Request.QueryString;
                    response = new
                    {
                        success = true,
                        data = new
                        {
                            token,
                            masterToken = token,
                            sessionId = _sessions.Count.ToString(),
                            masterValidityInSeconds = 14400,
                            sessionInfo = new { databaseName = query["databaseName"], schemaName = query["schemaName"] },
                            parameters = Array.Empty<object>()
                        }
                    };
                }
                else if (!_sessions.Contains(authorization))
                {
                    response = new { success = false, code = 390111, message = "Session no longer exists.  New login required to access the service." };
                }
                else if (path == "/session" && context.Request.QueryString["delete"] == "true")
                {
                    _sessions.Remove(authorization);
                    response = new { success = true };
                }
                else if (path == "/telemetry/send")
                {
                    response = new { success = true };
                }
                else if (path == "/queries/v1/query-request")
                {
                    response = Query(JsonDocument.Parse(body).RootElement);
                }
                else
                {
                    context.Response.StatusCode = 404;
                    response = new { success = false, message = $"{path} is not served." };
                }

                var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(response));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        private object Query(JsonElement request)
        {
            var queryId = $"01000000-0000-0000-0000-{++_queryCount:D12}";
            using var command = _database.CreateCommand();
            command.CommandText = ToSqlite(request.GetProperty("sqlText").GetString());
            if (request.TryGetProperty("bindings", out var bindings) && bindings.ValueKind == JsonValueKind.Object)
            {
                foreach (var binding in bindings.EnumerateObject())
                {
                    var value = binding.Value.GetProperty("value");
                    // Only a binding typed FIXED goes in as a long; REAL, BOOLEAN and every other
                    // type are bound as their text, unlike Snowflake, which converts each binding
                    // to its declared type.
                    command.Parameters.AddWithValue(":" + binding.Name,
                        value.ValueKind == JsonValueKind.Null ? DBNull.Value
                        : binding.Value.GetProperty("type").GetString() == "FIXED" ? long.Parse(value.GetString()) : value.GetString());
                }
            }

            try
            {
                using var reader = command.ExecuteReader();
                var kinds = new Type[reader.FieldCount];
                var rowset = new List<string[]>();
                while (reader.Read())
                {
                    var row = new string[reader.FieldCount];
                    for (var i = 0; i < row.Length; i++)
                    {
                        var value = reader.GetValue(i);
                        if (value != DBNull.Value)
                        {
                            kinds[i] ??= value.GetType();
                            row[i] = Convert.ToString(value, CultureInfo.InvariantCulture);
                        }
                    }

                    rowset.Add(row);
                }

                // Every column reports scale 0, precision 38 and nullable true whatever it holds,
                // where Snowflake reports each column's own scale, precision and nullability.
                var rowtype = Enumerable.Range(0, reader.FieldCount).Select(i => new
                {
                    name = reader.GetName(i),
                    type = _columnTypes.TryGetValue(reader.GetName(i), out var type) ? type
                        : kinds[i] == typeof(long) ? "FIXED" : kinds[i] == typeof(double) ? "REAL" : "TEXT",
                    scale = 0,
                    precision = 38,
                    nullable = true
                }).ToList();

                // Every statement, inserts and updates included, gets statementTypeId 4096, and
                // all rows come back inline in this one response, unlike Snowflake, which types
                // each statement and sends large results in chunks.
                return new
                {
                    success = true,
                    data = new { queryId, queryResultFormat = "json", statementTypeId = 4096, rowtype, rowset, total = rowset.Count, returned = rowset.Count }
                };
            }
            catch (SqliteException exception)
            {
                // Every SQLite failure gives code 2003 and SQLSTATE 42000, where Snowflake returns
                // a code and state matched to the kind of error.
                return new { success = false, code = 2003, message = exception.Message, data = new { queryId, sqlState = "42000" } };
            }
        }
    }
}
