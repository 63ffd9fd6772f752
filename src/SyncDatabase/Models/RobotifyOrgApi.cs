/*
 * Holds one org with an integer Id and a nullable DistrictId, renewal flag, country, name, type
 * and state.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class RobotifyOrgApi
    {
        public int Id { get; set; }
        public System.Nullable<int> DistrictId { get; set; }
        public System.Nullable<bool> AutoRenewSubscription { get; set; }
        public string Country { get; set; }
        public string CustomerType { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A string here, unlike the DateTime ServiceEndDate on other org classes, so it needs
        /// parsing before any date use.
        /// </summary>
        public string ServiceEndDate { get; set; }
        public string State { get; set; }
        public char OrganizationType { get; set; }
    }
    #pragma warning restore
    #endregion
}
