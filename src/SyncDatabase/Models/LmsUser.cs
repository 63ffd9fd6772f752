/*
 * Holds one user's name, email, username and tags, with a string OrgId and a nullable long
 * DistOrgId.
 */
using System;

namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class LmsUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string OrgId { get; set; }
        /// <summary>
        /// Null when no value is set; OrgId above is a string, not a number.
        /// </summary>
        public System.Nullable<long> DistOrgId { get; set; }
        public string RealmName { get; set; }
        public string Username { get; set; }
        public string Tags { get; set; }
    }
    #pragma warning restore
    #endregion
}
