/*
 * Carries address, ownership and sales-assignment text fields for one org, linked by a long OrgId,
 * with no behavior of its own.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class AlaOrgDemograph
    {
        public long OrgDemographId { get; set; }
        public long OrgId { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public string AltName { get; set; }
        /// <summary>
        /// Nullable, so null stays distinct from false when no value was set.
        /// </summary>
        public System.Nullable<bool> IsActiveUser { get; set; }
        public string AccountManager { get; set; }
        public string PdSpecialist { get; set; }
        public string StrategicAccountManager { get; set; }
        public string ExternalSalesRep { get; set; }
        public string InsideOutsideSales { get; set; }
        public string InsideSaleRep { get; set; }
        public string State { get; set; }
        public string Territory { get; set; }
        /// <summary>
        /// Created and updated dates are raw strings, so no date parsing or format check happens in
        /// this class.
        /// </summary>
        public System.String CreatedDate { get; set; }
        public System.String UpdatedDate { get; set; }
    }
    #pragma warning restore
    #endregion
}
