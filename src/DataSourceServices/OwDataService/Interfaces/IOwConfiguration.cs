/*
 * Declares one setting, a JSON connection list string, whose default is a JSON object with
 * DatabaseConnectionList set to null.
 */
using System.ComponentModel;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.ConfigurationManager.Attributes;


namespace Dalrobex.Components.DataSourceServices.OwDataService.Interfaces
{
    public interface IOwConfiguration : IConfiguration
    {
        [AwsConfiguration("dalrolor/database-connection-list")]
        [DefaultValue("{\"DatabaseConnectionList\":null}")]
        string DalroLorDatabaseConnectionList { get; }
    }
}
