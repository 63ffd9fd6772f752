namespace Dalrobex.Components.DataSourceServices.LmsDataService.Models
{
    /// <summary>
    /// A user row plus the group, school type and invalidation reason read from the realm query.
    /// </summary>
    public class LmsInvalidUserModel : Dalrobex.Components.SyncDatabase.Models.LmsUser
    {
        /// <summary>
        /// Gets or sets the group identifier.
        /// </summary>
        /// <value>The group identifier.</value>
        public int GroupId { get; set; }
        /// <summary>
        /// Gets or sets the invalidation reason.
        /// </summary>
        /// <value>The invalidation reason.</value>
        public string InvalidationReason { get; set; }
        /// <summary>
        /// Gets or sets the type of the school.
        /// </summary>
        /// <value>The type of the school.</value>
        public int SchoolType { get; set; }
    }
}
