/*
 * Runs SQL text against Snowflake for callers of IAlaDataSourceManager, building the connection
 * string from injected configuration each time a connection is made. TryGetReaderAsync opens a new
 * connection through GetConnectionAsync, which uses GetConnectionString, then passes the command
 * and parameters to the base class GetReaderAsync. Any failure in either step is logged and
 * rethrown, so callers see the original exception.
 */
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.DataSourceServices.AlaDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.Shared.Implementation;
using Dalrobex.Components.DataSourceServices.Shared.Models;
using Dalrobex.Components.DatabaseLogger;
using Snowflake.Data.Client;
using System;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Dalrobex.Components.DataSourceServices.AlaDataService.Implementation
{
    public sealed class AlaDataSourceManager : DataSourceManager, IAlaDataSourceManager
    {
        /// <summary>
        /// Read from the configuration manager once at construction and reused for every connection
        /// string this instance builds.
        /// </summary>
        private readonly IAlaConnectionInfo _configuration;

        public AlaDataSourceManager(IConfigurationManager<IAlaConnectionInfo> configurationManager, ILogger logger) : base(logger)
        {
            _configuration = configurationManager.Configuration;
        }

        public async Task<DbDataReader> TryGetReaderAsync(string commandText, QueryParameters parameters = null)
        {
            try
            {
                var connection = await GetConnectionAsync();

                return await GetReaderAsync(commandText, connection, parameters);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                // The bare throw keeps the original stack trace after the error has been logged.
                throw;
            }
        }

        protected override async Task<DbConnection> GetConnectionAsync()
        {
            var connection = new SnowflakeDbConnection
            {
                ConnectionString = GetConnectionString()
            };

            // A newly created connection starts closed, so in practice this always opens it.
            if (!connection.IsOpen())
            {
                await connection.OpenAsync();
            }

            return connection;
        }

        protected override string GetConnectionString()
        {
            var builder = new StringBuilder();

            builder.Append($"account={_configuration.SnowflakeHost};");
            builder.Append($"user={_configuration.SnowflakeUser};");
            builder.Append($"password={_configuration.SnowflakePassword};");
            builder.Append($"db={_configuration.SnowflakeDatabase};");
            builder.Append($"host={_configuration.SnowflakeHost};");
            builder.Append($"schema={_configuration.SnowflakeSchema};");
            // Sets a 300-second connection timeout and turns off pooling in the Snowflake driver,
            // so each call opens a new session.
            builder.Append("connection_timeout=300;");
            builder.Append("poolingEnabled=false;");

            var connectionString = builder.ToString();

            // Every occurrence of the password is swapped for a fixed phrase before logging; a
            // null or empty password skips Replace, which would throw on a null or empty search
            // string.
            var loggerOutput = string.IsNullOrEmpty(_configuration.SnowflakePassword) ? connectionString : connectionString.Replace(_configuration.SnowflakePassword, "You didn't say the magic word!");
            _logger.Info("Built the connection string for Snowflake: " + loggerOutput);

            return connectionString;
        }
    }
}
