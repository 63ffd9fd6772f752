/*
 * Holds one org with an integer Id, a separate string InternalId, category, state, product code
 * and creation date.
 */
using System;

namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class NetsuiteOrg
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string InternalId { get; set; }
        public string Category { get; set; }
        public string State { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads false, while DateCreated below may be null.
        /// </summary>
        public bool International { get; set; }
        public string ProductCode { get; set; }
        public System.Nullable<System.DateTime> DateCreated { get; set; }
    }
    #pragma warning restore
    #endregion
}
