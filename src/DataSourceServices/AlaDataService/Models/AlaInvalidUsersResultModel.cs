/*
 * Holds a set of invalid user records together with a separate total count.
 */
using System.Collections.Generic;

namespace Dalrobex.Components.DataSourceServices.AlaDataService.Models
{
    public class AlaInvalidUsersResultModel
    {
        public IEnumerable<AlaInvalidUserModel> AlaInvalidUsers { get; set; }
        public long TotalCount { get; set; }
    }
}
