/*
 * Holds a 16-bit settings id and its key name, with no logic or validation.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class AlaSettingsKey
    {
        public System.Int16 SettingsId { get; set; }
        public System.String KeyName { get; set; }
    }
    #pragma warning restore
    #endregion
}
