/*
 * Links a state code to a folder id string under an integer Id, with no validation.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class BoxState
    {
        public int Id { get; set; }
        public string StateCode { get; set; }
        public string FolderId { get; set; }
    }
    #pragma warning restore
    #endregion
}
