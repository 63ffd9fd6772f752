/*
 * Declares the Snowflake connection settings for the Ala data source: database, host, password,
 * schema and user. Each is tagged with an ala/ parameter name, and as an IConfiguration the
 * interface can be materialized by a BaseConfigurationManager.
 */
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.ConfigurationManager.Attributes;

namespace Dalrobex.Components.DataSourceServices.AlaDataService.Interfaces
{
    public interface IAlaConnectionInfo : IConfiguration
    {
        [AwsConfiguration("ala/snowflake-database")]
        string SnowflakeDatabase { get; }

        [AwsConfiguration("ala/snowflake-host")]
        string SnowflakeHost { get; }

        [AwsConfiguration("ala/snowflake-password")]
        string SnowflakePassword { get; }

        [AwsConfiguration("ala/snowflake-schema")]
        string SnowflakeSchema { get; }

        [AwsConfiguration("ala/snowflake-user")]
        string SnowflakeUser { get; }
    }
}
