/*
 * Describes one org by its own long id, optional parent, root and type ids, and several text
 * identifiers, as plain settable properties.
 */
using System;

namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class AlaOrganizations
    {
        public long OrgId { get; set; }
        public string OrgTitle { get; set; }
        /// <summary>
        /// Parent, root and type ids are nullable, so an org without them keeps null rather than
        /// zero.
        /// </summary>
        public System.Nullable<long> ParentOrgId { get; set; }
        public System.Nullable<long> RootOrgId { get; set; }
        public System.Nullable<long> OrgTypeId { get; set; }
        public string SourceExternalId { get; set; }
        public string LmsDisplayName { get; set; }
        /// <summary>
        /// Non-nullable, so an object built without setting it reads false.
        /// </summary>
        public bool IsActive { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string ExternalInstitutionId { get; set; }
        public string CustomerId { get; set; }
        /// <summary>
        /// Dates here are strings and are not parsed.
        /// </summary>
        public System.String CreatedDate { get; set; }
        public System.String UpdatedDate { get; set; }
    }
    #pragma warning restore
    #endregion
}
