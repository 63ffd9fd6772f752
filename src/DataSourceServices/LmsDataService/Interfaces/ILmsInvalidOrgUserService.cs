/*
 * Returns a page of invalid LMS users or a page of invalid LMS organizations, each in its own
 * result model, with the filter and page taken from the QueryParameters.
 */
using System.Threading.Tasks;
using Dalrobex.Components.DataSourceServices.LmsDataService.Models;
using Dalrobex.Components.DataSourceServices.Shared.Models;

namespace Dalrobex.Components.DataSourceServices.LmsDataService.Interfaces
{
    public interface ILmsInvalidOrgUserService
    {
        Task<LmsInvalidUsersResultModel> GetFilteredLmsInvalidUsersPagedAsync(QueryParameters parameters);

        Task<LmsInvalidOrgsResultModel> GetFilteredLmsInvalidOrgsPagedAsync(QueryParameters parameters);
    }
}
