namespace Dalrobex.Components.DataSourceServices.AlaDataService.Models
{
    /// <summary>
    /// A user row plus the reason it was judged invalid.
    /// </summary>
    public class AlaInvalidUserModel : Dalrobex.Components.SyncDatabase.Models.AlaUsers
    {
        /// <summary>
        /// Gets or sets the invalidation reason.
        /// </summary>
        /// <value>The invalidation reason.</value>
        public string InvalidationReason { get; set; }
    }
}
