/*
 * Pairs a 16-bit external system id with its name, as plain settable properties with no
 * validation.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class AlaExternalSystem
    {
        public System.Int16 ExternalSystemId { get; set; }
        public System.String Name { get; set; }
    }
    #pragma warning restore
    #endregion
}
