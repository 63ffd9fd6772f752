/*
 * A plain data record with no behaviour: long keys for a user, an org, a role and the link itself,
 * two flags, and dates kept as strings.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class AlaUserOrgs
    {
        public long UserOrgId { get; set; }
        public long OrgId { get; set; }
        public long UserId { get; set; }
        public long RoleId { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsDeleted { get; set; }
        public System.String CreatedDate { get; set; }
        public System.String UpdatedDate { get; set; }
    }
    #pragma warning restore
    #endregion
}
