/*
 * Holds invalid user models merged from the realm servers and the sum of their TotalCount values.
 */
using System.Collections.Generic;

namespace Dalrobex.Components.DataSourceServices.LmsDataService.Models
{
    public class LmsInvalidUsersResultModel
    {
        public IEnumerable<LmsInvalidUserModel> LmsInvalidUsers { get; set; }
        public long TotalCount { get; set; }
    }
}
