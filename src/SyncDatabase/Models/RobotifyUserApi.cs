namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class RobotifyUserApi
    {
        public int Id { get; set; }
        /// <summary>
        /// A nullable int, while RobotifyOrgApi.Id is a non-nullable int.
        /// </summary>
        public System.Nullable<int> OrganizationId { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Tags { get; set; }
        public string Username { get; set; }
    }
    #pragma warning restore
    #endregion
}
