/*
 * Holds one org's ids, name, type, state, tags, three nullable flags and two dates, plus two
 * optional long account ids.
 */
using System;

namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class OdyOrg
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Both long ids are nullable, so an org without them keeps null rather than zero.
        /// </summary>
        public System.Nullable<long> OdyAccountId { get; set; }
        public System.Nullable<long> DistOrgId { get; set; }
        public string ExternalId { get; set; }
        public string DistrictId { get; set; }
        public string CustomerType { get; set; }
        public string State { get; set; }
        public System.Nullable<System.DateTime> DateCreated { get; set; }
        public string Tags { get; set; }
        public System.Nullable<bool> Nwea { get; set; }
        public bool? Scantron { get; set; }
        public bool? Renaissance { get; set; }
        /// <summary>
        /// Nullable, so an org with no end date keeps null.
        /// </summary>
        public DateTime? ServiceEndDate { get; set; }
    }
    #pragma warning restore
    #endregion
}
