/*
 * A plain data record with no behaviour, holding one string SourcedId.
 */
namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class TwigUserApi
    {
        public string SourcedId { get; set; }
    }
    #pragma warning restore
    #endregion
}
