/*
 * Extends DalrolorOrg with a text reason for invalidity, and groups a sequence of such orgs with a
 * separate long TotalCount.
 */
using System.Collections.Generic;
using Dalrobex.Components.SyncDatabase.Models;

namespace Dalrobex.Components.DataSourceServices.OwDataService.Models
{
    public class OwInvalidOrgModel : DalrolorOrg
    {
        public string InvalidationReason { get; set; }

    }
    
    public class OwInvalidOrgsResultModel
    {
        public IEnumerable<OwInvalidOrgModel> OwInvalidOrgs { get; set; }

        public long TotalCount { get; set; }
    }
}
