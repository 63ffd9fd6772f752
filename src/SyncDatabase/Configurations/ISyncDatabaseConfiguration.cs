/*
 * Declares the sync Postgres connection string, tagged with its parameter name, and gives it both
 * a getter and a setter.
 */
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.ConfigurationManager.Attributes;

namespace Dalrobex.Components.SyncDatabase.Configurations
{
    public interface ISyncDatabaseConfiguration : IConfiguration
    {
        [AwsConfiguration("postgres/sync-postgres-connection-string")]
        string SyncPostgresConnectionString { get; set; }
    }
}
