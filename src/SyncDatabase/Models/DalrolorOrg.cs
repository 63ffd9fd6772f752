/*
 * Holds one customer's account, school and deployment fields as plain settable properties, with
 * the customer keyed by a long and the school by a Guid.
 */
using System;

namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class DalrolorOrg
    {
        public long CustomerId { get; set; }
        public string AccountId { get; set; }
        public string CrmId { get; set; }
        public string CustomerName { get; set; }
        public string RealmName { get; set; }
        /// <summary>
        /// A non-nullable Guid, unlike the string ids around it, so it cannot hold null.
        /// </summary>
        public System.Guid SchoolId { get; set; }
        public string SchoolName { get; set; }
        public string SchoolAkaName { get; set; }
        public string SalesChannelType { get; set; }
        public string DnsName { get; set; }
        public string State { get; set; }
        public string ProductType { get; set; }
        /// <summary>
        /// Nullable, so a missing quantity stays null instead of reading as zero.
        /// </summary>
        public System.Nullable<long> EntitlementQuantity { get; set; }
        public string Shard { get; set; }
    }
    #pragma warning restore
    #endregion
}
