/*
 * Holds one user account with a long Id, email, role data, status flags, tags and timestamps, with
 * no logic.
 */
using System;

namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class InternalUser
    {
        public long Id { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Every property except Id and the strings is nullable, so missing values stay null
        /// instead of false or zero.
        /// </summary>
        public bool? Active { get; set; }
        public bool? ChatOnly { get; set; }
        public DateTime? CreatedAt { get; set; }
        public long? CustomRoleId { get; set; }
        public int? RoleType { get; set; }
        public DateTime? LastLoginAt { get; set; }
        public bool? RestrictedAgent { get; set; }
        public string Role { get; set; }
        public bool? Suspended { get; set; }
        public string Tags { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
    #pragma warning restore
    #endregion
}
