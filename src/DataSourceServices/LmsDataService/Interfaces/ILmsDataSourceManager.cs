/*
 * Runs a command against the LMS database described by the given LmsConnectionInfo and returns a
 * reader; unlike the Ala version, parameters has no default.
 */
using System.Data.Common;
using System.Threading.Tasks;
using Dalrobex.Components.DataSourceServices.LmsDataService.Models;
using Dalrobex.Components.DataSourceServices.Shared.Models;

namespace Dalrobex.Components.DataSourceServices.LmsDataService.Interfaces
{
    public interface ILmsDataSourceManager
    {
        Task<DbDataReader> TryGetReaderAsync(string commandText, LmsConnectionInfo connectionInfo, QueryParameters parameters);
    }
}
