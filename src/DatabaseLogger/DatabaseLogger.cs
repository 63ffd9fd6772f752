/*
 * Stores and reads log entries in the "LogEntries" table, tagging each with the log id given at
 * construction so that a logger reads and deletes only its own entries. Every operation opens its
 * own connection from the stored connection string. The five level methods write synchronously
 * through Log, one insert per message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Npgsql;

namespace Dalrobex.Components.DatabaseLogger
{
    public class DatabaseLogger : ILogger
    {
        private readonly string _connectionString;
        /// <summary>
        /// Held as text because it is both written to and matched against the QueuedId column as a
        /// string.
        /// </summary>
        private readonly string _logId;

        public DatabaseLogger(string connectionString, Guid logId)
        {
            _connectionString = connectionString;
            _logId = logId.ToString();
        }

        public void Info(string message) => Log(MessageType.Info, message);
        public void Detail(string message) => Log(MessageType.Detail, message);
        public void Warning(string message) => Log(MessageType.Warning, message);
        public void Error(string message) => Log(MessageType.Error, message);
        public void Success(string message) => Log(MessageType.Success, message);

        private void Log(MessageType type, string message)
        {
            // A new connection is opened for each entry, and errors from opening or inserting
            // reach the caller of Info, Error and the other level methods.
            using var connection = new NpgsqlConnection(_connectionString);
            connection.Open();
            using var command = new NpgsqlCommand("INSERT INTO \"LogEntries\" (\"Id\", \"Type\", \"LogTime\", \"Message\", \"QueuedId\") VALUES (@id, @type, @time, @message, @queuedId)", connection);
            command.Parameters.AddWithValue("id", Guid.NewGuid().ToString());
            command.Parameters.AddWithValue("type", type.ToString());
            command.Parameters.AddWithValue("time", DateTime.UtcNow);
            // A null message is stored as database NULL; the object cast lets ?? combine a string
            // with DBNull.
            command.Parameters.AddWithValue("message", (object)message ?? DBNull.Value);
            command.Parameters.AddWithValue("queuedId", _logId);
            command.ExecuteNonQuery();
        }

        public async Task<List<LogEntry>> RetrieveLogsAsync(DateTime? postedSinceDate = null)
        {
            await using var connection = new NpgsqlConnection(_connectionString);
            await connection.OpenAsync();
            await using var command = new NpgsqlCommand("SELECT \"Id\", \"Type\", \"LogTime\", \"Message\", \"QueuedId\" FROM \"LogEntries\" WHERE \"QueuedId\" = @queuedId AND (@since IS NULL OR \"LogTime\" >= @since) ORDER BY \"LogTime\"", connection);
            command.Parameters.AddWithValue("queuedId", _logId);
            command.Parameters.Add(new NpgsqlParameter<DateTime?>("since", postedSinceDate?.ToUniversalTime()));
            await using var reader = await command.ExecuteReaderAsync();
            var entries = new List<LogEntry>();
            while (await reader.ReadAsync())
            {
                entries.Add(new LogEntry
                {
                    Id = reader.GetString(0),
                    Type = Enum.Parse<MessageType>(reader.GetString(1)),
                    LogTime = reader.GetDateTime(2),
                    Message = reader.IsDBNull(3) ? null : reader.GetString(3),
                    QueuedId = reader.GetString(4)
                });
            }

            return entries;
        }

        public async Task DeleteLogsAsync()
        {
            await using var connection = new NpgsqlConnection(_connectionString);
            await connection.OpenAsync();
            await using var command = new NpgsqlCommand("DELETE FROM \"LogEntries\" WHERE \"QueuedId\" = @queuedId", connection);
            command.Parameters.AddWithValue("queuedId", _logId);
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Only tests that a connection opens, and reports any exception through ErrorMessage
        /// rather than throwing it.
        /// </summary>
        public (bool ServiceHealth, string ErrorMessage) CheckServiceHealth()
        {
            try
            {
                using var connection = new NpgsqlConnection(_connectionString);
                connection.Open();
                return (true, null);
            }
            catch (Exception exception)
            {
                return (false, exception.Message);
            }
        }
    }
}
