/*
 * Lets callers depend on the sync database context through an interface. It exposes one DbSet per
 * entity: source data for Ala, Galletec, Box, LMS, Learnzillion, Ody, Dalrolor, Robotify, Twig and
 * Netsuite, plus staging, temp, preprocessed and plain user and org sets. Alongside these it
 * offers the Entity Framework Core members callers use (Model, Database, Attach, Entry,
 * SaveChanges) and a group of int-returning Execute methods.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Dalrobex.Components.SyncDatabase.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrobex.Components.SyncDatabase.Contexts
{
    public interface ISyncContext
    {
        /// <summary>
        /// The Ala sets cover extraction history, external systems and their settings, settings
        /// keys, organizations with demographics and types, users, and user-to-org links.
        /// </summary>
        DbSet<AlaDataExtractionHistory> AlaDataExtractionHistory { get; set; }
        DbSet<AlaExternalSystem> AlaExternalSystem { get; set; }
        DbSet<AlaExternalSystemSettings> AlaExternalSystemSettings { get; set; }
        DbSet<AlaOrgDemograph> AlaOrgDemograph { get; set; }
        DbSet<AlaOrgType> AlaOrgType { get; set; }
        DbSet<AlaOrganizations> AlaOrganizations { get; set; }
        DbSet<AlaSettingsKey> AlaSettingsKey { get; set; }
        DbSet<AlaUserOrgs> AlaUserOrgs { get; set; }
        DbSet<AlaUsers> AlaUsers { get; set; }
        DbSet<GalletecOrg> GalletecOrg { get; set; }
        DbSet<GalletecUser> GalletecUser { get; set; }
        DbSet<GalletecView> GalletecView { get; set; }
        DbSet<BoxProduct> BoxProducts { get; set; }
        DbSet<BoxState> BoxStates { get; set; }
        DbSet<EmailStatLogs> EmailStatLogs { get; set; }
        DbSet<InternalUser> InternalUser { get; set; }
        DbSet<LmsOrg> LmsOrg { get; set; }
        DbSet<LmsUser> LmsUser { get; set; }
        DbSet<LearnzillionOrg> LearnzillionOrg { get; set; }
        DbSet<LearnzillionUser> LearnzillionUser { get; set; }
        DbSet<OdyOrg> OdyOrg { get; set; }
        DbSet<OdyUser> OdyUser { get; set; }
        DbSet<DalrolorOrg> DalrolorOrg { get; set; }
        DbSet<DalrolorUser> DalrolorUser { get; set; }
        DbSet<Org> Org { get; set; }
        DbSet<PreprocessedOrg> PreprocessedOrg { get; set; }
        DbSet<PreprocessedUser> PreprocessedUser { get; set; }
        DbSet<RobotifyOrgApi> RobotifyOrgApi { get; set; }
        DbSet<RobotifyUserApi> RobotifyUserApi { get; set; }
        DbSet<RobotifyOrg> RobotifyOrg { get; set; }
        DbSet<RobotifyUser> RobotifyUser { get; set; }
        /// <summary>
        /// The Staging and Temp sets each hold orgs, users and user enrollments; only Staging adds
        /// a UserId set, matching the User, UserEnrollment and UserId trio further down.
        /// </summary>
        DbSet<StagingOrg> StagingOrg { get; set; }
        DbSet<StagingUser> StagingUser { get; set; }
        DbSet<StagingUserEnrollment> StagingUserEnrollment { get; set; }
        DbSet<StagingUserId> StagingUserId { get; set; }
        DbSet<SyncStatus> SyncStatus { get; set; }
        DbSet<TempOrg> TempOrg { get; set; }
        DbSet<TempUser> TempUser { get; set; }
        DbSet<TempUserEnrollment> TempUserEnrollment { get; set; }
        DbSet<TwigDistrictApi> TwigDistrictApi { get; set; }
        DbSet<TwigOrgApi> TwigOrgApi { get; set; }
        DbSet<TwigOrgUsers> TwigOrgUsers { get; set; }
        DbSet<TwigUserApi> TwigUserApi { get; set; }
        DbSet<TwigOrg> TwigOrg { get; set; }
        DbSet<TwigUser> TwigUser { get; set; }
        DbSet<User> User { get; set; }
        DbSet<UserEnrollment> UserEnrollment { get; set; }
        DbSet<UserId> UserId { get; set; }
        DbSet<NetsuiteOrg> NetsuiteOrg { get; set; }

        /// <summary>
        /// Generic helpers keyed by entity type T; Truncate requires a class type, but DetachAll
        /// has no constraint.
        /// </summary>
        void Truncate<T>() where T : class;
        void DetachAll<T>();
        /// <summary>
        /// These members match the names and signatures of EF Core's DbContext, so a DbContext
        /// subclass already provides them without extra code.
        /// </summary>
        IModel Model { get; }
        DatabaseFacade Database { get; }
        EntityEntry Attach(object entity);
        EntityEntry<TEntity> Attach<TEntity>(TEntity entity) where TEntity: class;
        EntityEntry Entry(object entity);
        EntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity: class;
        /// <summary>
        /// Ala import entry points, one for organizations and one for users, each returning an int
        /// from the implementation.
        /// </summary>
        int ExecuteAlaOrgsImport();
        int ExecuteAlaUsersImport();
        /// <summary>
        /// Cleanup entry points for Robotify and Twig orgs and users, and, below, for Zd data, orgs
        /// and users.
        /// </summary>
        int ExecuteRobotifyOrgCleanup();
        int ExecuteRobotifyUserCleanup();
        int ExecuteTwigOrgCleanup();
        int ExecuteTwigUserCleanup();
        int ExecuteZdDataCleanup();
        /// <summary>
        /// The Zd diff methods take an optional fullRefresh flag that defaults to false, so a call
        /// without arguments never asks for a full refresh.
        /// </summary>
        int ExecuteZdOrgDiffs(bool fullRefresh = false);
        int ExecuteZdOrgCleanup();
        int ExecuteZdUserDiff(bool fullRefresh = false);
        int ExecuteZdUserCleanup();
        int ExecuteZdUserEnrollmentsDiff(bool fullRefresh = false);
        int SaveChanges();
        /// <summary>
        /// The interface gives no default for the token, so callers going through it must pass one,
        /// for example CancellationToken.None.
        /// </summary>
        Task<int> SaveChangesAsync(CancellationToken cancellationToken);
    }
}
