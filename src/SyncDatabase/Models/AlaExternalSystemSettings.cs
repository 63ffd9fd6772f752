/*
 * Holds one settings value for an org as a string, keyed by a 16-bit settings key id, with no
 * logic.
 */
using System;

namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class AlaExternalSystemSettings
    {
        public System.Int64 SettingsId { get; set; }
        public System.Int64 OrgId { get; set; }
        public System.Int16 SettingsKeyId { get; set; }
        public System.String SettingsValue { get; set; }
        /// <summary>
        /// Both are nullable, so unset values stay null and the class applies no default.
        /// </summary>
        public System.Nullable<System.Int16> ExternalSystemId { get; set; }
        public System.Nullable<System.Boolean> Inherited { get; set; }
    }
    #pragma warning restore
    #endregion
}
