/*
 * Holds a user's ExternalId and Id strings; StagingUserId adds CurrentId.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class UserId
    {
        public string ExternalId { get; set; }
        public string Id { get; set; }
    }
    #pragma warning restore
    #endregion
}
