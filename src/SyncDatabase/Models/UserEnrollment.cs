/*
 * Same two decimal id properties as StagingUserEnrollment, kept as a separate class.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class UserEnrollment
    {
        public decimal UserZendeskId { get; set; }
        public decimal OrgZendeskId { get; set; }
    }
    #pragma warning restore
    #endregion
}
