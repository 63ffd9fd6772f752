namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class DalrolorUser
    {
        public System.Guid UserId { get; set; }
    }
    #pragma warning restore
    #endregion
}
