/*
 * Holds the invalid organization models read from the reporting server and the TotalCount the
 * query reported.
 */
using System.Collections.Generic;

namespace Dalrobex.Components.DataSourceServices.LmsDataService.Models
{
    public class LmsInvalidOrgsResultModel
    {
        public IEnumerable<LmsInvalidOrgModel> LmsInvalidOrgs { get; set; }
        public long TotalCount { get; set; }
    }
}
