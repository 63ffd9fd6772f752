/*
 * A plain data record with no behaviour, holding one string Id.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class PreprocessedUser
    {
        public string Id { get; set; }
    }
    #pragma warning restore
    #endregion
}
