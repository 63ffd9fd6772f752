/*
 * Holds one extraction record as plain settable properties with no logic; RetryCount is a 16-bit
 * short, so only values up to 32767 fit.
 */
using System;

namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class AlaDataExtractionHistory
    {
        public int Id { get; set; }
        public System.DateTime Date { get; set; }
        public bool IsExtractionComplete { get; set; }
        public System.Int16 RetryCount { get; set; }
        public System.DateTimeOffset LastExtractTime { get; set; }
    }
    #pragma warning restore
    #endregion
}
