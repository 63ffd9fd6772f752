/*
 * Returns a page of invalid Ala users or a page of invalid Ala organizations, each in its own
 * result model, with the filter and page taken from the QueryParameters.
 */
using System.Threading.Tasks;
using Dalrobex.Components.DataSourceServices.AlaDataService.Models;
using Dalrobex.Components.DataSourceServices.Shared.Models;

namespace Dalrobex.Components.DataSourceServices.AlaDataService.Interfaces
{
    public interface IAlaInvalidOrgUserService
    {
        Task<AlaInvalidUsersResultModel> GetFilteredAlaInvalidUsersPagedAsync(QueryParameters parameters);

        Task<AlaInvalidOrgsResultModel> GetFilteredAlaInvalidOrgsPagedAsync(QueryParameters parameters);
    }
}
