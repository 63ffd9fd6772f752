/*
 * Pairs an org id with a user id, both strings, with no logic.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class TwigOrgUsers
    {
        public string OrgId { get; set; }
        public string UserId { get; set; }
    }
    #pragma warning restore
    #endregion
}
