/*
 * Holds one org's ids, name, customer type and tags together with the id, name and short code of
 * its district, all as strings.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class TwigOrg
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CustomerType { get; set; }
        public string DistrictId { get; set; }
        public string DistrictName { get; set; }
        public string DistrictShortCode { get; set; }
        public string ExternalId { get; set; }
        public string Tags { get; set; }
    }
    #pragma warning restore
    #endregion
}
