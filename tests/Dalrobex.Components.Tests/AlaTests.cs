/*
 * Drives the ALA extract and the invalid org and user queries end to end, then checks what lands
 * in the sync database and the log. Each test must call ResolveAsync first. That call optionally
 * creates a new sync Postgres database from the schema script and passes its connection string and
 * the Snowflake settings to TestEnvironment.SetParameters. Only then does it build the provider
 * whose configuration manager, logger and ALA services the test resolves. The Snowflake server and
 * the last sync connection string are static, so tests share the server, and the retry test can
 * reopen one sync database with a second provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.DataSourceServices.AlaDataService;
using Dalrobex.Components.DataSourceServices.AlaDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.Shared.Models;
using Dalrobex.Components.DatabaseLogger;
using Dalrobex.Components.SyncDatabase.Contexts;
using Dalrobex.Components.SyncDatabase.Models;
using Dalrobex.Components.SyncDatabase.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalrobex.Components.Tests
{
    public class AlaTests
    {
        /// <summary>
        /// Path relative to the repository; RepositoryPath turns it into the file the shared
        /// Snowflake server is built from.
        /// </summary>
        private const string SampleData = "examples/ala-snowflake.sql";
        /// <summary>
        /// One server for the whole class; each test passes its Port to ResolveAsync, which writes
        /// it into the snowflake-host parameter.
        /// </summary>
        private static readonly SnowflakeStandIn.SnowflakeStandIn Snowflake = new SnowflakeStandIn.SnowflakeStandIn(TestEnvironment.RepositoryPath(SampleData));

        /// <summary>
        /// Connection string of the most recently created sync database, kept between ResolveAsync
        /// calls so that newSyncDatabase false reopens the same database with its rows.
        /// </summary>
        private static string _syncDatabase;

        /// <summary>
        /// Parameters are set before BuildServiceProvider, so the singletons resolved afterwards
        /// see this call's values.
        /// </summary>
        private static async Task<ServiceProvider> ResolveAsync(int snowflakePort, bool newSyncDatabase = true)
        {
            if (newSyncDatabase)
            {
                // CreateDatabaseAsync builds a database from the sync schema script and returns
                // its connection string, which becomes the sync-postgres parameter.
                _syncDatabase = await TestEnvironment.CreateDatabaseAsync("ala_sync", "src/SyncDatabase/sync-database.sql");
            }

            // The host string carries the port and scheme=http, so the Snowflake connection goes
            // to localhost on the given port over http.
            TestEnvironment.SetParameters(new Dictionary<string, string>
            {
                ["postgres/sync-postgres-connection-string"] = _syncDatabase,
                ["ala/snowflake-host"] = $"localhost;port={snowflakePort};scheme=http",
                ["ala/snowflake-user"] = "ala",
                ["ala/snowflake-password"] = "secret",
                ["ala/snowflake-database"] = "ANALYTICS_PROD",
                ["ala/snowflake-schema"] = "DIM_MODEL"
            });
            var services = new ServiceCollection();
            // Open generic registration: any IConfigurationManager<T> a service asks for resolves
            // to one AwsConfigurationManager<T> singleton per T.
            services.AddSingleton(typeof(IConfigurationManager<>), typeof(AwsConfigurationManager<>));
            services.AddSingleton<ILoggerFactory, DatabaseLoggerFactory>();
            // A fresh Guid per provider gives this provider's logger its own log id, so LogsAsync
            // sees only the entries of this test's run.
            services.AddSingleton(sp => sp.GetRequiredService<ILoggerFactory>().CreateLogger(Guid.NewGuid()));
            services.AddPostgresDatabase();
            services.AddAlaDataServices();
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Sorts so the check ignores row order, e.g. ids 4, 1, 2 become "1 2 4".
        /// </summary>
        private static string Ids<T>(IEnumerable<T> ids) => string.Join(" ", ids.OrderBy(i => i));

        /// <summary>
        /// Keeps the order the service returned, so these checks also pin the ordering, e.g. total
        /// 4 with ids 4, 6 gives "4: 4 6".
        /// </summary>
        private static string Page<T>(long total, IEnumerable<T> ids) => $"{total}: {string.Join(" ", ids)}";

        /// <summary>
        /// Splits at each space that follows a period and sorts ordinally, so reasons compare
        /// regardless of the order they were joined in, e.g. "B x. A y." becomes "A y. B x.".
        /// </summary>
        private static string Sorted(string reasons) => string.Join(" ", Regex.Split(reasons, @"(?<=\.) ").OrderBy(r => r, StringComparer.Ordinal));

        /// <summary>
        /// Retrieves this logger's entries and keeps only the messages of one type, in retrieval
        /// order.
        /// </summary>
        private static async Task<string[]> LogsAsync(ServiceProvider provider, MessageType type) =>
            (await provider.GetRequiredService<ILogger>().RetrieveLogsAsync()).Where(e => e.Type == type).Select(e => e.Message).ToArray();

        /// <summary>
        /// Org 3 and user 3 are absent from the copied tables, while user 0 is present; today's
        /// history row must be complete with no retries, and no error may be logged.
        /// </summary>
        [Fact]
        public async Task ExtractCopiesTheRowsTheFiltersKeepAndCompletesToday()
        {
            using var provider = await ResolveAsync(Snowflake.Port);

            await provider.GetRequiredService<IAlaExtractService>().ExtractAlaUsersOrgs();

            var sync = provider.GetRequiredService<ISyncContext>();
            Assert.Equal("1:Canvas 2:Schoology", string.Join(" ", sync.AlaExternalSystem.OrderBy(e => e.ExternalSystemId).Select(e => $"{e.ExternalSystemId}:{e.Name}")));
            // Settings 101 has no external system id and Inherited true, while 100 points at
            // system 1.
            Assert.Equal("100:1:False 101::True", string.Join(" ", sync.AlaExternalSystemSettings.OrderBy(s => s.SettingsId).Select(s => $"{s.SettingsId}:{s.ExternalSystemId}:{s.Inherited}")));
            Assert.Equal("1 2 4", Ids(sync.AlaOrganizations.Select(o => o.OrgId)));
            Assert.Equal("Northwind District", sync.AlaOrganizations.Single(o => o.OrgId == 1).OrgTitle);
            Assert.Equal("10 11 13 14", Ids(sync.AlaOrgDemograph.Select(d => d.OrgDemographId)));
            Assert.Equal("1 2", Ids(sync.AlaOrgType.Select(t => t.OrgTypeId)));
            Assert.Equal("1 2", Ids(sync.AlaSettingsKey.Select(k => k.SettingsId)));
            Assert.Equal("1000 1001 1002 1004", Ids(sync.AlaUserOrgs.Select(u => u.UserOrgId)));
            Assert.Equal("0 1 2 4", Ids(sync.AlaUsers.Select(u => u.UserId)));
            Assert.Equal(("Ann", 7L), (sync.AlaUsers.Single(u => u.UserId == 1).FirstName, sync.AlaUsers.Single(u => u.UserId == 2).GradeLevel));
            var history = Assert.Single(sync.AlaDataExtractionHistory);
            // Date is compared as a UTC calendar date, so the run must mark today rather than any
            // recent time.
            Assert.Equal((DateTime.UtcNow.Date, true, (short)0), (history.Date.ToUniversalTime().Date, history.IsExtractionComplete, history.RetryCount));
            Assert.Empty(await LogsAsync(provider, MessageType.Error));
        }

        [Fact]
        public async Task ASecondRunTheSameDayLogsThatTheExtractCompletedAndChangesNothing()
        {
            using var provider = await ResolveAsync(Snowflake.Port);
            var sync = provider.GetRequiredService<ISyncContext>();
            // Marks today as done before the run; RetryCount is left at its default.
            sync.AlaDataExtractionHistory.Add(new AlaDataExtractionHistory { Date = DateTime.UtcNow, IsExtractionComplete = true });
            // Saved before the extract so the row is already in the database when the service
            // checks today's history.
            sync.SaveChanges();

            await provider.GetRequiredService<IAlaExtractService>().ExtractAlaUsersOrgs();

            // Exactly one success message and no copied organizations show that the run did
            // nothing else.
            Assert.StartsWith("Extract already completed today", Assert.Single(await LogsAsync(provider, MessageType.Success)));
            Assert.Empty(provider.GetRequiredService<ISyncContext>().AlaOrganizations);
        }

        /// <summary>
        /// Two runs on one sync database: the first against a stopped server, the second against an
        /// empty data file.
        /// </summary>
        [Fact]
        public async Task WithSnowflakeDownTheFailureIsLoggedTodayStaysIncompleteAndALaterFailureRaisesRetryCount()
        {
            // Its own instance, so stopping it leaves the shared server serving the other tests.
            var down = new SnowflakeStandIn.SnowflakeStandIn(TestEnvironment.RepositoryPath(SampleData));
            down.Stop();
            using (var provider = await ResolveAsync(down.Port))
            {
                await provider.GetRequiredService<IAlaExtractService>().ExtractAlaUsersOrgs();

                // Errors are logged plus exactly one warning announcing the failure; the history
                // row exists but stays incomplete with RetryCount 0.
                Assert.NotEmpty(await LogsAsync(provider, MessageType.Error));
                Assert.StartsWith("ALA data extract process failed", Assert.Single(await LogsAsync(provider, MessageType.Warning)));
                var history = Assert.Single(provider.GetRequiredService<ISyncContext>().AlaDataExtractionHistory);
                Assert.Equal((false, (short)0), (history.IsExtractionComplete, history.RetryCount));
            }

            // Reading /dev/null gives an empty data file, and this run is not expected to complete
            // either.
            var empty = new SnowflakeStandIn.SnowflakeStandIn("/dev/null");
            // Passing false keeps the first run's sync database, so its incomplete history row is
            // the one this run finds.
            using (var provider = await ResolveAsync(empty.Port, newSyncDatabase: false))
            {
                await provider.GetRequiredService<IAlaExtractService>().ExtractAlaUsersOrgs();

                var history = Assert.Single(provider.GetRequiredService<ISyncContext>().AlaDataExtractionHistory);
                // Still a single row: the later failure raises RetryCount from 0 to 1 on it
                // instead of adding another row for today.
                Assert.Equal((false, (short)1), (history.IsExtractionComplete, history.RetryCount));
            }
        }

        /// <summary>
        /// Four invalid orgs, each once with its reasons merged; Sorted makes reason order
        /// irrelevant, while the org order 5, 3, 4, 6 is checked as returned.
        /// </summary>
        [Fact]
        public async Task InvalidOrgsComeOnceWithAllTheirReasons()
        {
            using var provider = await ResolveAsync(Snowflake.Port);
            var result = await provider.GetRequiredService<IAlaInvalidOrgUserService>()
                .GetFilteredAlaInvalidOrgsPagedAsync(new QueryParameters { PageSize = 10, SearchText = "" });

            const string Not = "This organization does not have";
            Assert.Equal(4, result.TotalCount);
            Assert.Equal(new[]
            {
                "5 False: This organization is not active.", $"3 True: {Not} a valid name.",
                $"4 True: This child organization does not have a parent organization. {Not} demograph data.",
                $"6 True: {Not} a valid category. {Not} a valid type."
            }, result.AlaInvalidOrgs.Select(o => $"{o.OrgId} {o.IsActive}: {Sorted(o.InvalidationReason)}"));
        }

        /// <summary>
        /// Five invalid users in the order 6, 4, 5, 3, 0; users 6 and 4 have no organization, and
        /// user 0 fails only on its ID.
        /// </summary>
        [Fact]
        public async Task InvalidUsersComeOnceWithAllTheirReasonsAndUsersWithoutOrganizationAreListed()
        {
            using var provider = await ResolveAsync(Snowflake.Port);
            var result = await provider.GetRequiredService<IAlaInvalidOrgUserService>()
                .GetFilteredAlaInvalidUsersPagedAsync(new QueryParameters { PageSize = 10, SearchText = "" });

            const string User = "This user does not", Not = "This user does not have a valid";
            Assert.Equal(5, result.TotalCount);
            Assert.Equal(new[]
            {
                $"6: {User} belong to an organization. {Not} first or last name.",
                $"4: {User} belong to an organization.", $"5: {Not} first or last name.",
                $"3: {Not} email address. {Not} first or last name.", $"0: {Not} ID."
            }, result.AlaInvalidUsers.Select(u => $"{u.UserId}: {Sorted(u.InvalidationReason)}"));
        }

        /// <summary>
        /// Page is zero-based: with size 2, Page 1 of orgs 5, 3, 4, 6 is 4, 6 and of users 6, 4, 5,
        /// 3, 0 is 5, 3, while TotalCount stays the full count.
        /// </summary>
        [Fact]
        public async Task PageAndPageSizeChooseTheWindowAndSearchTextFilters()
        {
            using var provider = await ResolveAsync(Snowflake.Port);
            var service = provider.GetRequiredService<IAlaInvalidOrgUserService>();

            var orgs = await service.GetFilteredAlaInvalidOrgsPagedAsync(new QueryParameters { Page = 1, PageSize = 2, SearchText = "" });
            Assert.Equal("4: 4 6", Page(orgs.TotalCount, orgs.AlaInvalidOrgs.Select(o => o.OrgId)));
            // Search narrows both the rows and TotalCount: "Valley" leaves only org 6.
            orgs = await service.GetFilteredAlaInvalidOrgsPagedAsync(new QueryParameters { PageSize = 2, SearchText = "Valley" });
            Assert.Equal("1: 6", Page(orgs.TotalCount, orgs.AlaInvalidOrgs.Select(o => o.OrgId)));

            var users = await service.GetFilteredAlaInvalidUsersPagedAsync(new QueryParameters { Page = 1, PageSize = 2, SearchText = "" });
            Assert.Equal("5: 5 3", Page(users.TotalCount, users.AlaInvalidUsers.Select(u => u.UserId)));
            // "Cruz" leaves only user 4.
            users = await service.GetFilteredAlaInvalidUsersPagedAsync(new QueryParameters { PageSize = 2, SearchText = "Cruz" });
            Assert.Equal("1: 4", Page(users.TotalCount, users.AlaInvalidUsers.Select(u => u.UserId)));
        }
    }
}
