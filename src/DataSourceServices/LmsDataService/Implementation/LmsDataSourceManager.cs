/*
 * Runs SQL text against a SQL Server chosen on each call. TryGetReaderAsync stores the caller's
 * connection details in a field. GetConnectionAsync then builds and opens a SqlConnection from
 * GetConnectionString, which reads that field, and the base class GetReaderAsync executes the
 * command. Failures are logged and turned into a null reader instead of an exception, so callers
 * must check for null.
 */
using Dalrobex.Components.DataSourceServices.LmsDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.LmsDataService.Models;
using Dalrobex.Components.DataSourceServices.Shared.Implementation;
using Dalrobex.Components.DataSourceServices.Shared.Models;
using Dalrobex.Components.DatabaseLogger;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Dalrobex.Components.DataSourceServices.LmsDataService.Implementation
{
    public sealed class LmsDataSourceManager : DataSourceManager, ILmsDataSourceManager
    {
        /// <summary>
        /// Per-call state shared between TryGetReaderAsync and GetConnectionString. It is null
        /// until TryGetReaderAsync has run, so GetConnectionString must not be reached before then.
        /// </summary>
        private LmsConnectionInfo _connectionInfo;

        public LmsDataSourceManager(ILogger logger) : base(logger)
        {

        }

        public async Task<DbDataReader> TryGetReaderAsync(string commandText, LmsConnectionInfo connectionInfo, QueryParameters parameters)
        {
            _connectionInfo = connectionInfo;

            try
            {
                var connection = await GetConnectionAsync();

                return await GetReaderAsync(commandText, connection, parameters);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                // Returning null instead of rethrowing lets a caller skip a failed server and
                // carry on with the others.
                return null;
            }
        }

        protected override async Task<DbConnection> GetConnectionAsync()
        {
            var connection = new SqlConnection
            {
                ConnectionString = GetConnectionString()
            };

            if (connection.State == System.Data.ConnectionState.Closed)
            {
                await connection.OpenAsync();
            }

            return connection;
        }

        protected override string GetConnectionString()
        {
            // ConnectTimeout is in seconds, so opening a connection may wait up to five minutes.
            var builder = new SqlConnectionStringBuilder
            {
                ConnectTimeout = 300,
                DataSource = _connectionInfo.ServerName,
                IntegratedSecurity = false,
                Password = _connectionInfo.Password,
                PersistSecurityInfo = true,
                UserID = _connectionInfo.Username
            };

            var connectionString = builder.ToString();

            var loggerOutput = string.IsNullOrEmpty(_connectionInfo.Password) ? connectionString : connectionString.Replace(_connectionInfo.Password, "You didn't say the magic word!");
            _logger.Info("Built the connection string for SQL Server: " + loggerOutput);

            return connectionString;
        }
    }
}
