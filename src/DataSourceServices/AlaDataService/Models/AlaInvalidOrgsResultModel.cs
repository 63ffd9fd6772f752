/*
 * Holds a set of invalid organization records together with a separate total count.
 */
using System.Collections.Generic;

namespace Dalrobex.Components.DataSourceServices.AlaDataService.Models
{
    public class AlaInvalidOrgsResultModel
    {
        public IEnumerable<AlaInvalidOrgModel> AlaInvalidOrgs { get; set; }
        public long TotalCount { get; set; }
    }
}
