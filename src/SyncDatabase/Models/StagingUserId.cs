/*
 * Holds three string ids for one user, ExternalId, Id and CurrentId, with no logic.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class StagingUserId
    {
        public string ExternalId { get; set; }
        public string Id { get; set; }
        public string CurrentId { get; set; }
    }
    #pragma warning restore
    #endregion
}
