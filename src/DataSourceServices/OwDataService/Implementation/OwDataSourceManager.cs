/*
 * Opens Postgres connections and readers for the Ow data service on top of the shared
 * DataSourceManager. TryGetReaderAsync first stores the caller's connection settings in a field.
 * GetConnectionAsync then builds the connection string from that field and opens a new connection.
 * The base GetReaderAsync runs the command on that connection, and any failure is logged and
 * returned as a null reader.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using Npgsql;
using Dalrobex.Components.DataSourceServices.OwDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.OwDataService.Models;
using Dalrobex.Components.DatabaseLogger;
using Dalrobex.Components.DataSourceServices.Shared.Implementation;
using Dalrobex.Components.DataSourceServices.Shared.Models;

namespace Dalrobex.Components.DataSourceServices.OwDataService.Implementation
{
    public sealed class OwDataSourceManager : DataSourceManager, IOwDataSourceManager
    {
        /// <summary>
        /// Set by TryGetReaderAsync and read by GetConnectionString, so it must be assigned before
        /// any connection is built.
        /// </summary>
        private OwConnectionInfo _connectionInfo;
        
        public OwDataSourceManager(ILogger logger) : base(logger) { }
                
        public async Task<DbDataReader> TryGetReaderAsync(
            string commandText, 
            OwConnectionInfo connectionInfo, 
            QueryParameters parameters)
        {
            _connectionInfo = connectionInfo;
            
            try
            {
                var connection = await GetConnectionAsync();
                // The reader is opened with CommandBehavior.CloseConnection, so disposing it also
                // closes this connection.
                return await GetReaderAsync(commandText, connection, parameters);
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
            }

            // Reached only after an exception has been logged, so callers must check for null.
            return null;
        }

        /// <summary>
        /// Gets a Postgres connection from the package's data source.
        /// It is encouraged for the implementing database manager classes to cache
        /// expensive computation
        /// </summary>
        protected override async Task<DbConnection> GetConnectionAsync()
        {
            var connection = new NpgsqlConnection
            {
                ConnectionString = GetConnectionString()
            };

            // A freshly created connection starts Closed, so it is opened here, because
            // GetReaderAsync needs an open connection.
            if (connection.FullState == System.Data.ConnectionState.Closed)
            {
                await connection.OpenAsync();
            }

            return connection;
        }

        /// <summary>
        /// Gets a Postgres connection string for the implementing package's data source.
        /// It is encouraged for the implementing database manager classes to cache
        /// expensive computation
        /// </summary>
        protected override string GetConnectionString()
        {
            // Timeout is in seconds and matches the 300-second command timeout set in
            // GetReaderAsync.
            var connectionString = new NpgsqlConnectionStringBuilder
            {
                Database = _connectionInfo.Database,
                Host = _connectionInfo.Host,
                Password = _connectionInfo.Password,
                Timeout = 300,
                Username = _connectionInfo.Username
            }.ToString();
            
            // String.Replace throws on a null or empty search string, so a null or empty password
            // skips redaction.
            var redactedConnectionString = string.IsNullOrEmpty(_connectionInfo.Password)
                ? connectionString
                : connectionString.Replace(_connectionInfo.Password, "You didn't say the magic word!");
            
            _logger.Info("Built the connection string for Postgres: " + redactedConnectionString);

            return connectionString;
        }

    }
}
