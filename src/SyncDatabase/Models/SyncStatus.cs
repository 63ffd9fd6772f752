/*
 * Records one sync run as a long list of start and end timestamps, one pair per stage or per
 * source import, plus completion, full-refresh and retry fields. Only StartTime is a required
 * time; every other time is nullable, so a null end time shows that stage has no recorded finish.
 * Nothing in this class enforces the order of stages or that an end follows its start.
 */
using System;

namespace Dalrobex.Components.SyncDatabase.Models
{
    #region Generated Code
    #pragma warning disable
    public class SyncStatus
    {
        public int Id { get; set; }
        /// <summary>
        /// A plain bool separate from CompleteTime, so the two agree only when both are set
        /// together.
        /// </summary>
        public bool Complete { get; set; }
        /// <summary>
        /// The only non-nullable time, so an unset StartTime reads DateTime.MinValue rather than
        /// null.
        /// </summary>
        public System.DateTime StartTime { get; set; }
        public System.Nullable<System.DateTime> CompleteTime { get; set; }
        public System.Nullable<System.DateTime> OdyImportStartTime { get; set; }
        public System.Nullable<System.DateTime> OdyImportCompleteTime { get; set; }
        public System.Nullable<System.DateTime> LmsImportStartTime { get; set; }
        public System.Nullable<System.DateTime> LmsImportCompleteTime { get; set; }
        public System.Nullable<System.DateTime> OwImportStartTime { get; set; }
        public System.Nullable<System.DateTime> OwImportCompleteTime { get; set; }
        public System.Nullable<System.DateTime> OrgCleanupStartTime { get; set; }
        public System.Nullable<System.DateTime> OrgCleanupEndTime { get; set; }
        public System.Nullable<System.DateTime> OrgDeltaStartTime { get; set; }
        public System.Nullable<System.DateTime> OrgDeltaEndTime { get; set; }
        public System.Nullable<System.DateTime> OrgBatchSendStartTime { get; set; }
        public System.Nullable<System.DateTime> OrgBatchSendEndTime { get; set; }
        /// <summary>
        /// Org and user batch stages carry a third time, ResultProcessingEndTime, with no matching
        /// start field.
        /// </summary>
        public System.Nullable<System.DateTime> OrgBatchResultProcessingEndTime { get; set; }
        public System.Nullable<System.DateTime> UserCleanupStartTime { get; set; }
        public System.Nullable<System.DateTime> UserCleanupEndTime { get; set; }
        public System.Nullable<System.DateTime> UserDeltaStartTime { get; set; }
        public System.Nullable<System.DateTime> UserDeltaEndTime { get; set; }
        public System.Nullable<System.DateTime> UserBatchSendStartTime { get; set; }
        public System.Nullable<System.DateTime> UserBatchSendEndTime { get; set; }
        public System.Nullable<System.DateTime> UserBatchResultProcessingEndTime { get; set; }
        public System.Nullable<System.DateTime> UserEnrollmentDeltaStartTime { get; set; }
        public System.Nullable<System.DateTime> UserEnrollmentDeltaEndTime { get; set; }
        public System.Nullable<System.DateTime> UserEnrollmentBatchSendStartTime { get; set; }
        public System.Nullable<System.DateTime> UserEnrollmentBatchSendEndTime { get; set; }
        public System.Nullable<System.DateTime> DataCleanupStartTime { get; set; }
        /// <summary>
        /// Named EndDate unlike the other EndTime fields, though typed DateTime? like them; search
        /// by the exact name.
        /// </summary>
        public System.Nullable<System.DateTime> DataCleanupEndDate { get; set; }
        /// <summary>
        /// Non-nullable, so a run reads false unless set otherwise.
        /// </summary>
        public bool FullRefresh { get; set; }
        public System.Nullable<System.DateTime> AlaImportStartTime { get; set; }
        public System.Nullable<System.DateTime> AlaImportCompleteTime { get; set; }
        public System.Nullable<System.DateTime> LearnzillionImportStartTime { get; set; }
        public System.Nullable<System.DateTime> LearnzillionImportCompleteTime { get; set; }
        /// <summary>
        /// Nullable int, so null stays distinct from zero retries.
        /// </summary>
        public System.Nullable<int> RetryCount { get; set; }
        /// <summary>
        /// Box stages form their own start and complete pairs per source, separate from the import
        /// pairs above.
        /// </summary>
        public System.Nullable<System.DateTime> AlaBoxStartTime { get; set; }
        public System.Nullable<System.DateTime> AlaBoxCompleteTime { get; set; }
        public System.Nullable<System.DateTime> LmsBoxStartTime { get; set; }
        public System.Nullable<System.DateTime> LmsBoxCompleteTime { get; set; }
        public System.Nullable<System.DateTime> OdyBoxStartTime { get; set; }
        public System.Nullable<System.DateTime> OdyBoxCompleteTime { get; set; }
        public System.Nullable<System.DateTime> OwBoxStartTime { get; set; }
        public System.Nullable<System.DateTime> OwBoxCompleteTime { get; set; }
        /// <summary>
        /// Robotify, Netsuite and Twig imports pair StartTime with EndTime, while the other imports
        /// use CompleteTime; match the exact name when querying.
        /// </summary>
        public System.Nullable<System.DateTime> RobotifyImportStartTime { get; set; }
        public System.Nullable<System.DateTime> RobotifyImportEndTime { get; set; }
        public System.Nullable<System.DateTime> NetsuiteImportStartTime { get; set; }
        public System.Nullable<System.DateTime> NetsuiteImportEndTime { get; set; }
        public System.Nullable<System.DateTime> TwigImportStartTime { get; set; }
        public System.Nullable<System.DateTime> TwigImportEndTime { get; set; }
    }
    #pragma warning restore
    #endregion
}
