/*
 * Checks the LMS invalid org and user queries against SqlServer endpoints backed by sample
 * Postgres databases: one reporting server for organizations and one server per realm for users.
 * The shared Servers task starts every server once and yields the parameter set.
 * CreateServiceAsync copies that set, adds the realm maximum and builds a provider, so each test
 * gets a fresh service and logger over the same servers. Realms 02 and 03 load the same script, so
 * every invalid user appears once per realm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.DataSourceServices.LmsDataService.Extensions;
using Dalrobex.Components.DataSourceServices.LmsDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.Shared.Models;
using Dalrobex.Components.DatabaseLogger;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;
using SqlServer = SqlServerStandIn.SqlServerStandIn;

namespace Dalrobex.Components.Tests
{
    public class LmsTests
    {
        // Made once: dropping the databases would break pooled connections. Realm NN listens on the pattern's port with
        // "00" replaced by NN; realm 04's database is missing, so that server does not answer a login.
        private static readonly Lazy<Task<Dictionary<string, string>>> Servers = new Lazy<Task<Dictionary<string, string>>>(async () =>
        {
            // The reporting login reuses the user name and password of TestEnvironment's Postgres
            // connection string.
            var parameters = new Dictionary<string, string>
            {
                ["postgres/sync-postgres-connection-string"] = await TestEnvironment.CreateDatabaseAsync("lms_sync", "src/SyncDatabase/sync-database.sql"),
                ["lms/zone-c-reporting-username"] = Server.Username,
                ["lms/zone-c-reporting-password"] = Server.Password
            };
            // Realms 02 and 03 share one script, which is why the user tests expect each user
            // twice; lms_realm_04 is never created.
            await TestEnvironment.CreateDatabaseAsync("lms_reporting", "examples/lms-reporting.sql");
            await TestEnvironment.CreateDatabaseAsync("lms_realm_02", "examples/lms-realm.sql");
            await TestEnvironment.CreateDatabaseAsync("lms_realm_03", "examples/lms-realm.sql");
            // The reporting server picks its own port, and the parameter uses the host,port form.
            parameters["lms/zone-c-reporting-server-name"] = $"localhost,{new SqlServer(Database("lms_reporting")).Port}";
            // Tries blocks of 100 ports from 29400 until all three realm servers start; a
            // SocketException moves to the next block, e.g. one at 29402 leads to 29502, 29503 and
            // 29504 with the pattern localhost,29500.
            for (var port = 29400; ; port += 100)
            {
                try
                {
                    new SqlServer(Database("lms_realm_02"), port + 2);
                    new SqlServer(Database("lms_realm_03"), port + 3);
                    new SqlServer(Database("lms_realm_04"), port + 4);
                    parameters["lms/zone-c-realm-server-name"] = $"localhost,{port}";
                    return parameters;
                }
                catch (SocketException)
                {
                }
            }
        });

        /// <summary>
        /// Parsed once from TestEnvironment.PostgresConnectionString; its host, port and
        /// credentials feed Database and the reporting login.
        /// </summary>
        private static readonly NpgsqlConnectionStringBuilder Server = new NpgsqlConnectionStringBuilder(TestEnvironment.PostgresConnectionString);
        /// <summary>
        /// Page 0 with size 50, more than any result here holds, so one page shows every row.
        /// </summary>
        private static readonly QueryParameters AllRows = new QueryParameters { Page = 0, PageSize = 50, SearchText = "" };
        /// <summary>
        /// Email-check reason text shared by the user assertions.
        /// </summary>
        private const string Email = "This user does not have a valid email address.";

        /// <summary>
        /// Four invalid orgs in name order, each with its reasons joined in a fixed order; the last
        /// org, X, is also checked field by field, including a null Tags.
        /// </summary>
        [Fact]
        public async Task InvalidOrgsComeFromTheReportingServerWithAllTheirReasons()
        {
            var (service, _) = await CreateServiceAsync(4);

            var result = await service.GetFilteredLmsInvalidOrgsPagedAsync(AllRows);

            Assert.Equal(4, result.TotalCount);
            Assert.Equal(
                new[]
                {
                    "Demo Academy: This is a demo organization.", "Northwind High: This is an internal organization.",
                    "QA Test District: This is a test organization. This is an internal organization.",
                    "X: This organization does not have a valid name. This is a test organization. This is an internal organization."
                },
                result.LmsInvalidOrgs.Select(o => $"{o.Name}: {o.InvalidationReason}"));
            var x = result.LmsInvalidOrgs.Last();
            Assert.Equal(("ORG-1003", "Test site", "Internal", "CA", "300", "5003", "03", null), (x.Id, x.Description, x.CustomerType, x.State, x.DistrictId, x.ExternalId, x.Realm, x.Tags));
            Assert.Equal((new DateTime(2020, 5, 20, 8, 0, 0), false, false, true), (x.DateCreated, x.Nwea, x.Renaissance, x.Scantron));
        }

        /// <summary>
        /// Eight users, four from each of realms 02 and 03; ordinal sorting makes the check
        /// independent of which server answered first.
        /// </summary>
        [Fact]
        public async Task InvalidUsersComeFromEveryRealmServerWithAllTheirReasons()
        {
            var (service, _) = await CreateServiceAsync(4);

            var result = await service.GetFilteredLmsInvalidUsersPagedAsync(AllRows);

            Assert.Equal(8, result.TotalCount);
            var users = new[]
            {
                $"Carol White: {Email}", $"Demo Teacher: {Email} This is a demo user.",
                $"Quinn Tester: {Email} This is a test user. This is an internal user.", "Smith: This user does not have a valid first or last name."
            };
            Assert.Equal(users.Select(u => $"02 {u}").Concat(users.Select(u => $"03 {u}")),
                result.LmsInvalidUsers.Select(u => $"{u.RealmName} {u.Name}: {u.InvalidationReason}").OrderBy(u => u, StringComparer.Ordinal));
            // First, because qa.tester comes back once per realm.
            var quinn = result.LmsInvalidUsers.First(u => u.Username == "qa.tester");
            Assert.Equal(("U-4", "quinn@noemail.com", "ORG-1004", 400L, 40, 2, "internal"), (quinn.Id, quinn.Email, quinn.OrgId, quinn.DistOrgId, quinn.GroupId, quinn.SchoolType, quinn.Tags));
        }

        /// <summary>
        /// With realm maximum 5, the missing lms_realm_04 must be logged as an error naming that
        /// database, while the rows of 02 and 03 still come back with total 8.
        /// </summary>
        [Fact]
        public async Task ARealmServerThatDoesNotAnswerIsLeftOutWithItsErrorLogged()
        {
            var (service, logger) = await CreateServiceAsync(5);

            var result = await service.GetFilteredLmsInvalidUsersPagedAsync(AllRows);

            Assert.Equal(8, result.TotalCount);
            Assert.Equal(new[] { "02", "03" }, result.LmsInvalidUsers.Select(u => u.RealmName).Distinct().OrderBy(r => r));
            Assert.Contains(await logger.RetrieveLogsAsync(), e => e.Type == MessageType.Error && e.Message.Contains("lms_realm_04"));
        }

        /// <summary>
        /// Paging and search apply on each server. Org page 1 of size 3 holds only X, the fourth of
        /// four. User page 1 of size 1 yields one Demo Teacher per realm, with the total still 8.
        /// "NORTHWIND" finds ORG-1006, and "noemail" finds U-4 once per realm.
        /// </summary>
        [Fact]
        public async Task EachServerIsPagedAndSearched()
        {
            var (service, _) = await CreateServiceAsync(4);

            var orgs = await service.GetFilteredLmsInvalidOrgsPagedAsync(new QueryParameters { Page = 1, PageSize = 3, SearchText = "" });
            var users = await service.GetFilteredLmsInvalidUsersPagedAsync(new QueryParameters { Page = 1, PageSize = 1, SearchText = "" });
            var foundOrgs = await service.GetFilteredLmsInvalidOrgsPagedAsync(new QueryParameters { Page = 0, PageSize = 50, SearchText = "NORTHWIND" });
            var foundUsers = await service.GetFilteredLmsInvalidUsersPagedAsync(new QueryParameters { Page = 0, PageSize = 50, SearchText = "noemail" });

            Assert.Equal((4L, "X"), (orgs.TotalCount, orgs.LmsInvalidOrgs.Single().Name));
            Assert.Equal((8L, "Demo Teacher Demo Teacher"), (users.TotalCount, string.Join(" ", users.LmsInvalidUsers.Select(u => u.Name))));
            Assert.Equal((1L, "ORG-1006"), (foundOrgs.TotalCount, foundOrgs.LmsInvalidOrgs.Single().Id));
            Assert.Equal((2L, "U-4 U-4"), (foundUsers.TotalCount, string.Join(" ", foundUsers.LmsInvalidUsers.Select(u => u.Id))));
        }

        /// <summary>
        /// Connection string with Server's host and port and the given database name, without
        /// credentials, handed to each SqlServer.
        /// </summary>
        private static string Database(string name) => new NpgsqlConnectionStringBuilder { Host = Server.Host, Port = Server.Port, Database = name }.ToString();

        /// <summary>
        /// Awaiting Servers starts the servers on first use; copying into a new dictionary keeps
        /// each test's realm-maximum value out of the shared set.
        /// </summary>
        private static async Task<(ILmsInvalidOrgUserService, ILogger)> CreateServiceAsync(int realmMaximum)
        {
            TestEnvironment.SetParameters(new Dictionary<string, string>(await Servers.Value) { ["lms/realm-maximum"] = realmMaximum.ToString() });

            var services = new ServiceCollection();
            services.AddSingleton(typeof(IConfigurationManager<>), typeof(AwsConfigurationManager<>));
            services.AddSingleton<ILoggerFactory, DatabaseLoggerFactory>();
            // A logger with a fresh log id per provider, returned so a test can read only its own
            // entries.
            services.AddSingleton(sp => sp.GetRequiredService<ILoggerFactory>().CreateLogger(Guid.NewGuid()));
            services.AddLmsDataServices();

            var provider = services.BuildServiceProvider();
            return (provider.GetRequiredService<ILmsInvalidOrgUserService>(), provider.GetRequiredService<ILogger>());
        }
    }
}
