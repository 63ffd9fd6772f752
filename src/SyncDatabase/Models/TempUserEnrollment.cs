/*
 * Pairs a user and an org by their external id strings rather than numeric ids.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class TempUserEnrollment
    {
        public string UserExternalId { get; set; }
        public string OrgExternalId { get; set; }
    }
    #pragma warning restore
    #endregion
}
