namespace Dalrobex.Components.SyncDatabase.Contexts;

using System.Linq;
using Microsoft.EntityFrameworkCore;

public partial class SyncContext
{
    public void Truncate<T>() where T : class
    {
        var entityType = Model.FindEntityType(typeof(T));
        Database.ExecuteSqlRaw($"TRUNCATE TABLE \"{entityType.GetSchema() ?? "public"}\".\"{entityType.GetTableName()}\"");
    }

    public void DetachAll<T>()
    {
        foreach (var entry in ChangeTracker.Entries().Where(e => e.Entity is T).ToList())
        {
            entry.State = EntityState.Detached;
        }
    }

    public int ExecuteAlaOrgsImport() => Database.SqlQuery<int>($"SELECT ala_orgs_import() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteAlaUsersImport() => Database.SqlQuery<int>($"SELECT ala_users_import() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteRobotifyOrgCleanup() => Database.SqlQuery<int>($"SELECT robotify_org_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteRobotifyUserCleanup() => Database.SqlQuery<int>($"SELECT robotify_user_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteTwigOrgCleanup() => Database.SqlQuery<int>($"SELECT twig_org_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteTwigUserCleanup() => Database.SqlQuery<int>($"SELECT twig_user_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdDataCleanup() => Database.SqlQuery<int>($"SELECT zd_data_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdOrgDiffs(bool fullRefresh = false) => Database.SqlQuery<int>($"SELECT zd_org_diffs({fullRefresh}) AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdOrgCleanup() => Database.SqlQuery<int>($"SELECT zd_org_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdUserDiff(bool fullRefresh = false) => Database.SqlQuery<int>($"SELECT zd_user_diff({fullRefresh}) AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdUserCleanup() => Database.SqlQuery<int>($"SELECT zd_user_cleanup() AS \"Value\"").AsEnumerable().Single();
    public int ExecuteZdUserEnrollmentsDiff(bool fullRefresh = false) => Database.SqlQuery<int>($"SELECT zd_user_enrollments_diff({fullRefresh}) AS \"Value\"").AsEnumerable().Single();
}
