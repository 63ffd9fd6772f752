/*
 * A plain data record with no behaviour: a Guid user key, a school Guid that may be null, and
 * user, first, last and email strings.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class DalrolorUser
    {
        public System.Guid UserId { get; set; }
        public System.Nullable<System.Guid> SchoolId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }
    #pragma warning restore
    #endregion
}
