/*
 * Creates DatabaseLogger instances for a given log id, reading the sync database's Postgres
 * connection string from configuration on each call.
 */
using System;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.SyncDatabase.Configurations;

namespace Dalrobex.Components.DatabaseLogger
{
    public class DatabaseLoggerFactory : ILoggerFactory
    {
        private readonly IConfigurationManager<ISyncDatabaseConfiguration> _configurationManager;

        public DatabaseLoggerFactory(IConfigurationManager<ISyncDatabaseConfiguration> configurationManager)
        {
            _configurationManager = configurationManager;
        }

        public ILogger CreateLogger(Guid logId) => new DatabaseLogger(_configurationManager.Configuration.SyncPostgresConnectionString, logId);
    }
}
