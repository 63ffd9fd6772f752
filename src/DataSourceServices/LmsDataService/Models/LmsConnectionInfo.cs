/*
 * Holds the server name and SQL login used to build one LmsDataSourceManager connection.
 */
namespace Dalrobex.Components.DataSourceServices.LmsDataService.Models
{
    public class LmsConnectionInfo
    {
        public string ServerName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
