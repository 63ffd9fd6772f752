namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class AlaOrgType
    {
        /// <summary>
        /// This is a short, while AlaOrganizations holds OrgTypeId as a nullable long.
        /// </summary>
        public short OrgTypeId { get; set; }
        public string OrgTypeName { get; set; }
        public System.String CreatedDate { get; set; }
    }
    #pragma warning restore
    #endregion
}
