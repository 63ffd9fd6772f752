/*
 * Integration tests that build a real PostgreSQL database from the repository's SQL scripts and
 * publish its connection string as a configuration parameter. They then resolve ISyncContext from
 * a dependency injection container and check it against that database. Each test calls
 * CreateContextAsync first, which recreates the database, so every test starts from tables holding
 * only what its scripts create. Fresh resolves the context again from the same provider, and the
 * tests read through that result after SaveChanges or Truncate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.SyncDatabase.Contexts;
using Dalrobex.Components.SyncDatabase.Models;
using Dalrobex.Components.SyncDatabase.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalrobex.Components.Tests
{
    public class SyncDatabaseTests : IDisposable
    {
        /// <summary>
        /// Assigned only in CreateContextAsync, so it stays null for a test that never builds one;
        /// Dispose uses ?. for that case.
        /// </summary>
        private ServiceProvider _provider;

        private async Task<ISyncContext> CreateContextAsync()
        {
            // The sync_tests database is dropped and recreated on every call, so rows saved by an
            // earlier test never reach a later one.
            var connectionString = await TestEnvironment.CreateDatabaseAsync("sync_tests", "src/SyncDatabase/sync-database.sql", "stubs/SyncRoutines/sync-routines.sql");
            // Published before the provider is built, so every AwsConfigurationManager the
            // provider creates sees this test's connection string.
            TestEnvironment.SetParameters(new Dictionary<string, string> { ["postgres/sync-postgres-connection-string"] = connectionString });
            var services = new ServiceCollection();
            // An open generic registration, so each closed IConfigurationManager<T> resolves to
            // AwsConfigurationManager<T> as its own singleton.
            services.AddSingleton(typeof(IConfigurationManager<>), typeof(AwsConfigurationManager<>));
            services.AddPostgresDatabase();
            _provider = services.BuildServiceProvider();
            return Fresh();
        }

        private ISyncContext Fresh() => _provider.GetRequiredService<ISyncContext>();

        public void Dispose() => _provider?.Dispose();

        [Fact]
        public async Task RowsAddedToDbSetsAreReadBackFromTheConfiguredDatabase()
        {
            var context = await CreateContextAsync();
            var schoolId = Guid.NewGuid();
            context.AlaOrganizations.Add(new AlaOrganizations { OrgId = 42, OrgTitle = "North" });
            context.TwigOrgUsers.Add(new TwigOrgUsers { OrgId = "o1", UserId = "u1" });
            context.DalrolorOrg.Add(new DalrolorOrg { SchoolId = schoolId, CustomerId = 7 });
            context.AlaDataExtractionHistory.Add(new AlaDataExtractionHistory { Date = DateTime.UtcNow });
            context.SaveChanges();

            var read = Fresh();
            // Confirms the context is connected to the database CreateContextAsync just created,
            // not to some other configured one.
            Assert.Equal("sync_tests", read.Database.GetDbConnection().Database);
            Assert.Equal("North", read.AlaOrganizations.Single(o => o.OrgId == 42).OrgTitle);
            Assert.Equal("u1", read.TwigOrgUsers.Single().UserId);
            Assert.Equal(7, read.DalrolorOrg.Single(o => o.SchoolId == schoolId).CustomerId);
            // Id is never set before saving, so this passes only if a value above zero was
            // assigned during the save.
            Assert.True(read.AlaDataExtractionHistory.Single().Id > 0);
        }

        [Fact]
        public async Task TruncateEmptiesThatTableAloneAndDetachAllDetachesThatTypeAlone()
        {
            var context = await CreateContextAsync();
            context.AlaUsers.Add(new AlaUsers { UserId = 1 });
            context.AlaOrgType.Add(new AlaOrgType { OrgTypeId = 2 });
            context.SaveChanges();

            // Checked through Fresh, so the empty result must come from the database itself;
            // AlaOrgType has to keep its one saved row.
            context.Truncate<AlaUsers>();
            Assert.Empty(Fresh().AlaUsers);
            Assert.Single(Fresh().AlaOrgType);

            var user = new AlaUsers { UserId = 3 };
            var orgType = new AlaOrgType { OrgTypeId = 4 };
            context.AlaUsers.Add(user);
            context.AlaOrgType.Add(orgType);
            // Nothing is saved here; only tracked entries of the given type change, so the user
            // becomes Detached while the org type stays Added.
            context.DetachAll<AlaUsers>();
            Assert.Equal(EntityState.Detached, context.Entry(user).State);
            Assert.Equal(EntityState.Added, context.Entry(orgType).State);
        }

        [Fact]
        public async Task EachExecuteCallReturnsWhatItsRoutineReports()
        {
            var context = await CreateContextAsync();
            context.StagingOrg.AddRange(new StagingOrg { Id = "a" }, new StagingOrg { Id = "b" });
            // Target-typed new takes the element type of the Org set.
            context.Org.Add(new() { Id = "a" });
            context.AlaUsers.Add(new AlaUsers { UserId = 1 });
            context.SaveChanges();

            // Each expected value pairs by position with the call at the same position in the
            // second array. ExecuteZdOrgDiffs, ExecuteZdUserDiff and ExecuteZdUserEnrollmentsDiff
            // each run twice, first without and then with true. The array elements are evaluated
            // left to right, so each routine runs after the ones before it.
            Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0, 1, 2, 2, 0, 0, 0, 0, 0 }, new[]
            {
                context.ExecuteAlaOrgsImport(), context.ExecuteAlaUsersImport(), context.ExecuteRobotifyOrgCleanup(),
                context.ExecuteRobotifyUserCleanup(), context.ExecuteTwigOrgCleanup(), context.ExecuteTwigUserCleanup(),
                context.ExecuteZdDataCleanup(), context.ExecuteZdOrgDiffs(), context.ExecuteZdOrgDiffs(true),
                context.ExecuteZdOrgCleanup(), context.ExecuteZdUserDiff(), context.ExecuteZdUserDiff(true),
                context.ExecuteZdUserCleanup(), context.ExecuteZdUserEnrollmentsDiff(), context.ExecuteZdUserEnrollmentsDiff(true)
            });
        }
    }
}
