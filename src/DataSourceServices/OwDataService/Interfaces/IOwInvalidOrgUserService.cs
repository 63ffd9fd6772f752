/*
 * Returns a page of invalid Ow users or a page of invalid Ow organizations, each in its own result
 * model, with the filter and page taken from the QueryParameters.
 */
using System.Threading.Tasks;
using Dalrobex.Components.DataSourceServices.OwDataService.Models;
using Dalrobex.Components.DataSourceServices.Shared.Models;


namespace Dalrobex.Components.DataSourceServices.OwDataService.Interfaces
{
    public interface IOwInvalidOrgUserService
    {
        Task<OwInvalidUsersResultModel> GetFilteredOwInvalidUsersPagedAsync(QueryParameters parameters);

        Task<OwInvalidOrgsResultModel> GetFilteredOwInvalidOrgsPagedAsync(QueryParameters parameters);
    }
}
