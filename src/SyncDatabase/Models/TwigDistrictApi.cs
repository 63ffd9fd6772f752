/*
 * Holds one district's SourcedId, name and short code as plain strings, with no validation.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class TwigDistrictApi
    {
        public string SourcedId { get; set; }
        public string Name { get; set; }
        public string ShortCode { get; set; }
    }
    #pragma warning restore
    #endregion
}
