/*
 * Links a product code to a state code under an integer Id; both codes are free strings.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class BoxProduct
    {
        public int Id { get; set; }
        public string StateCode { get; set; }
        public string ProductCode { get; set; }
    }
    #pragma warning restore
    #endregion
}
