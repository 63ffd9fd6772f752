/*
 * Extends DalrolorUser with a text reason for invalidity, and groups a sequence of such users with
 * a separate long TotalCount.
 */
using System.Collections.Generic;
using Dalrobex.Components.SyncDatabase.Models;

namespace Dalrobex.Components.DataSourceServices.OwDataService.Models
{
    public class OwInvalidUserModel : DalrolorUser
    {
        public string InvalidationReason { get; set; }

    }
    
    public class OwInvalidUsersResultModel
    {
        public IEnumerable<OwInvalidUserModel> OwInvalidUsers { get; set; }

        public long TotalCount { get; set; }
    }
}
