/*
 * Holds one user's identity, name and login fields plus several external id strings, with no
 * behavior.
 */
using System;

namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class AlaUsers
    {
        public long UserId { get; set; }
        public string Email { get; set; }
        public string ExternalId { get; set; }
        public string FirstName { get; set; }
        /// <summary>
        /// Nullable, so an unknown grade stays null instead of zero.
        /// </summary>
        public System.Nullable<long> GradeLevel { get; set; }
        public string LastName { get; set; }
        public string LoginName { get; set; }
        /// <summary>
        /// All date and login times in this class are strings, so any date comparison needs parsing
        /// first.
        /// </summary>
        public System.String CreatedDate { get; set; }
        public System.String UpdatedDate { get; set; }
        public string NweaId { get; set; }
        public System.String LastLogin { get; set; }
        public System.String FirstLogin { get; set; }
        public string RenaissanceId { get; set; }
    }
    #pragma warning restore
    #endregion
}
