/*
 * An LmsOrg record extended with a description and the reason it was flagged invalid.
 */
namespace Dalrobex.Components.DataSourceServices.LmsDataService.Models
{
    public class LmsInvalidOrgModel : Dalrobex.Components.SyncDatabase.Models.LmsOrg
    {
        public string Description { get; set; }
        public string InvalidationReason { get; set; }
    }
}
