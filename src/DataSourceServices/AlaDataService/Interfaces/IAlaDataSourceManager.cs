/*
 * Runs a command text against the Ala data source and returns a reader; the query parameters are
 * optional and default to null.
 */
using System.Data.Common;
using System.Threading.Tasks;
using Dalrobex.Components.DataSourceServices.Shared.Models;

namespace Dalrobex.Components.DataSourceServices.AlaDataService.Interfaces
{
    public interface IAlaDataSourceManager
    {
        Task<DbDataReader> TryGetReaderAsync(string commandText, QueryParameters parameters = null);
    }
}
