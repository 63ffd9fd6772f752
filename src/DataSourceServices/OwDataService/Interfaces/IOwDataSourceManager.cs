/*
 * Runs a command against the Ow database described by the given OwConnectionInfo and returns a
 * reader; the parameters argument has no default.
 */
using System.Data.Common;
using System.Threading.Tasks;
using Dalrobex.Components.DataSourceServices.OwDataService.Models;
using Dalrobex.Components.DataSourceServices.Shared.Models;

namespace Dalrobex.Components.DataSourceServices.OwDataService.Interfaces
{
    public interface IOwDataSourceManager
    {
        Task<DbDataReader> TryGetReaderAsync(string commandText, OwConnectionInfo connectionInfo, QueryParameters parameters);
    }
}
