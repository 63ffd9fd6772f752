// TEMPORARY: replaced by the OW issue (9).
using System;
using System.Threading.Tasks;
using Dalrobex.Components.DataSourceServices.OwDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.OwDataService.Models;
using Dalrobex.Components.DataSourceServices.Shared.Models;

namespace Dalrobex.Components.DataSourceServices.OwDataService.Implementation
{
    public sealed class OwInvalidOrgUserService : IOwInvalidOrgUserService
    {
        public Task<OwInvalidUsersResultModel> GetFilteredOwInvalidUsersPagedAsync(QueryParameters parameters) => throw new NotImplementedException();
        public Task<OwInvalidOrgsResultModel> GetFilteredOwInvalidOrgsPagedAsync(QueryParameters parameters) => throw new NotImplementedException();
    }
}
