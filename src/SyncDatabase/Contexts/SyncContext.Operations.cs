/*
 * Adds to SyncContext its EF Core key mapping and a set of raw database operations. These truncate
 * an entity's table, detach tracked entities of a type, and call server-side import, cleanup and
 * diff functions that each return a single integer.
 */
namespace Dalrobex.Components.SyncDatabase.Contexts;

using System.Linq;
using Microsoft.EntityFrameworkCore;
using Models;

public partial class SyncContext
{
    /// <summary>
    /// ValueGeneratedNever makes EF Core insert the key values already set on the entities rather
    /// than expect the database to create them. The three types configured only through Id rely on
    /// the convention that a property named Id is the key. The Twig types are keyed by SourcedId,
    /// and the pair-keyed types combine two ids, so EF Core tracks at most one UserEnrollment per
    /// (UserZendeskId, OrgZendeskId) pair.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<AlaExternalSystem>(e => { e.HasKey(x => x.ExternalSystemId); e.Property(x => x.ExternalSystemId).ValueGeneratedNever(); });
        modelBuilder.Entity<AlaExternalSystemSettings>(e => { e.HasKey(x => x.SettingsId); e.Property(x => x.SettingsId).ValueGeneratedNever(); });
        modelBuilder.Entity<AlaOrgDemograph>(e => { e.HasKey(x => x.OrgDemographId); e.Property(x => x.OrgDemographId).ValueGeneratedNever(); });
        modelBuilder.Entity<AlaOrgType>(e => { e.HasKey(x => x.OrgTypeId); e.Property(x => x.OrgTypeId).ValueGeneratedNever(); });
        modelBuilder.Entity<AlaOrganizations>(e => { e.HasKey(x => x.OrgId); e.Property(x => x.OrgId).ValueGeneratedNever(); });
        modelBuilder.Entity<AlaSettingsKey>(e => { e.HasKey(x => x.SettingsId); e.Property(x => x.SettingsId).ValueGeneratedNever(); });
        modelBuilder.Entity<AlaUserOrgs>(e => { e.HasKey(x => x.UserOrgId); e.Property(x => x.UserOrgId).ValueGeneratedNever(); });
        modelBuilder.Entity<AlaUsers>(e => { e.HasKey(x => x.UserId); e.Property(x => x.UserId).ValueGeneratedNever(); });
        modelBuilder.Entity<DalrolorOrg>(e => { e.HasKey(x => x.SchoolId); e.Property(x => x.SchoolId).ValueGeneratedNever(); });
        modelBuilder.Entity<DalrolorUser>(e => { e.HasKey(x => x.UserId); e.Property(x => x.UserId).ValueGeneratedNever(); });
        modelBuilder.Entity<InternalUser>().Property(x => x.Id).ValueGeneratedNever();
        modelBuilder.Entity<RobotifyOrgApi>().Property(x => x.Id).ValueGeneratedNever();
        modelBuilder.Entity<RobotifyUserApi>().Property(x => x.Id).ValueGeneratedNever();
        modelBuilder.Entity<TwigDistrictApi>().HasKey(x => x.SourcedId);
        modelBuilder.Entity<TwigOrgApi>().HasKey(x => x.SourcedId);
        modelBuilder.Entity<TwigUserApi>().HasKey(x => x.SourcedId);
        modelBuilder.Entity<TwigOrgUsers>().HasKey(x => new { x.OrgId, x.UserId });
        modelBuilder.Entity<UserEnrollment>().HasKey(x => new { x.UserZendeskId, x.OrgZendeskId });
        modelBuilder.Entity<StagingUserEnrollment>().HasKey(x => new { x.UserZendeskId, x.OrgZendeskId });
        modelBuilder.Entity<TempUserEnrollment>().HasKey(x => new { x.UserExternalId, x.OrgExternalId });
    }

    /// <summary>
    /// Builds the schema-qualified, quoted table name from the model, using "public" when no schema
    /// is mapped, and truncates the table directly in the database. Entities of T that are already
    /// tracked stay tracked, which DetachAll can clear.
    /// </summary>
    public void Truncate<T>() where T : class
    {
        var entityType = Model.FindEntityType(typeof(T));
        Database.ExecuteSqlRaw($"TRUNCATE TABLE \"{entityType.GetSchema() ?? "public"}\".\"{entityType.GetTableName()}\"");
    }

    public void DetachAll<T>()
    {
        // ToList copies the matching entries first so the loop does not enumerate the tracker
        // while changing it. The is test also matches subclasses of T.
        foreach (var entry in ChangeTracker.Entries().Where(e => e.Entity is T).ToList())
        {
            // Detached entities are ignored by later SaveChanges calls.
            entry.State = EntityState.Detached;
        }
    }

    /// <summary>
    /// Each Execute method runs one server-side function. SqlQuery&lt;int&gt; reads a column named
    /// "Value", which is why every call aliases its result. AsEnumerable keeps Single from being
    /// composed into the SQL, and Single throws unless exactly one row returns.
    /// </summary>
    public int ExecuteAlaOrgsImport() => Database.SqlQuery<int>($"SELECT ala_orgs_import() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteAlaUsersImport() => Database.SqlQuery<int>($"SELECT ala_users_import() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteRobotifyOrgCleanup() => Database.SqlQuery<int>($"SELECT robotify_org_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteRobotifyUserCleanup() => Database.SqlQuery<int>($"SELECT robotify_user_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteTwigOrgCleanup() => Database.SqlQuery<int>($"SELECT twig_org_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteTwigUserCleanup() => Database.SqlQuery<int>($"SELECT twig_user_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdDataCleanup() => Database.SqlQuery<int>($"SELECT zd_data_cleanup() AS \"Value\"").AsEnumerable().Single();
    /// <summary>
    /// Because SqlQuery takes a FormattableString, the interpolated fullRefresh becomes a database
    /// parameter rather than literal text. It defaults to false.
    /// </summary>
    public int ExecuteZdOrgDiffs(bool fullRefresh = false) => Database.SqlQuery<int>($"SELECT zd_org_diffs({fullRefresh}) AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdOrgCleanup() => Database.SqlQuery<int>($"SELECT zd_org_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdUserDiff(bool fullRefresh = false) => Database.SqlQuery<int>($"SELECT zd_user_diff({fullRefresh}) AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdUserCleanup() => Database.SqlQuery<int>($"SELECT zd_user_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdUserEnrollmentsDiff(bool fullRefresh = false) => Database.SqlQuery<int>($"SELECT zd_user_enrollments_diff({fullRefresh}) AS \"Value\"").AsEnumerable().Single();
}
