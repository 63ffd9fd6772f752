/*
 * An AlaOrganizations record extended with the reason it was judged invalid.
 */
using Dalrobex.Components.SyncDatabase.Models;

namespace Dalrobex.Components.DataSourceServices.AlaDataService.Models
{
    public class AlaInvalidOrgModel : AlaOrganizations
    {
        public string InvalidationReason { get; set; }
    }
}
