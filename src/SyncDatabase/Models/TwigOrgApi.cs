/*
 * Holds one org's SourcedId, name and type string, with DistrictSourcedId naming its district by
 * string id.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class TwigOrgApi
    {
        public string SourcedId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string DistrictSourcedId { get; set; }
    }
    #pragma warning restore
    #endregion
}
