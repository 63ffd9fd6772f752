/*
 * Records a message text with the DateTime it was created, under an integer Id.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class EmailStatLogs
    {
        public int Id { get; set; }
        public System.DateTime TimeCreated { get; set; }
        public string Message { get; set; }
    }
    #pragma warning restore
    #endregion
}
