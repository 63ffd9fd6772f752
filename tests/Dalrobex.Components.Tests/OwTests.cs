/*
 * Checks the OW invalid org and user queries across the two sample databases named in a JSON
 * connection list parameter. CreateServiceAsync turns its i-th host into the entry for
 * ow_dalrolor_{i+1}, sets the parameters and builds a provider. The service queries each listed
 * database, merges the rows, sums their totals and leaves out any database it cannot reach. The
 * sample and sync databases are created once through SampleDatabases and shared by every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.DataSourceServices.OwDataService;
using Dalrobex.Components.DataSourceServices.OwDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.Shared.Models;
using Dalrobex.Components.DatabaseLogger;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;

namespace Dalrobex.Components.Tests
{
    public class OwTests
    {
        /// <summary>
        /// Runs once for the class; the sync database is created last, and its connection string is
        /// the value each test awaits.
        /// </summary>
        private static readonly Lazy<Task<string>> SampleDatabases = new Lazy<Task<string>>(async () =>
        {
            await TestEnvironment.CreateDatabaseAsync("ow_dalrolor_1", "examples/dalrolor-1.sql");
            await TestEnvironment.CreateDatabaseAsync("ow_dalrolor_2", "examples/dalrolor-2.sql");
            return await TestEnvironment.CreateDatabaseAsync("ow_sync", "src/SyncDatabase/sync-database.sql");
        });

        /// <summary>
        /// Its host, user name and password go into each connection-list entry.
        /// </summary>
        private static readonly NpgsqlConnectionStringBuilder Server = new NpgsqlConnectionStringBuilder(TestEnvironment.PostgresConnectionString);
        /// <summary>
        /// Page 0 of size 50, large enough for every result here.
        /// </summary>
        private static readonly QueryParameters AllRows = new QueryParameters { Page = 0, PageSize = 50, SearchText = "" };

        /// <summary>
        /// Five orgs over both databases; sorting by name makes the check independent of which
        /// database answered first, and Demo School carries two reasons and a zero entitlement
        /// quantity.
        /// </summary>
        [Fact]
        public async Task InvalidOrgsComeWithAllTheirReasonsFromEveryDatabase()
        {
            var service = await CreateServiceAsync(Server.Host, Server.Host);

            var result = await service.GetFilteredOwInvalidOrgsPagedAsync(AllRows);

            const string Not = "This organization does not have";
            Assert.Equal(5, result.TotalCount);
            Assert.Equal(
                new[]
                {
                    $"Birch Academy: {Not} a valid sales channel.", $"Cedar Ridge High: {Not} a CRM account.",
                    $"Demo School: {Not} a valid name. {Not} an entitlement.", $"Pine Hill Elementary: {Not} an entitlement.",
                    $"ZZ Old Campus: {Not} a valid name."
                },
                result.OwInvalidOrgs.Select(o => $"{o.SchoolName}: {o.InvalidationReason}").OrderBy(r => r));
            var demo = result.OwInvalidOrgs.Single(o => o.SchoolName == "Demo School");
            Assert.Equal((1002L, "CRM-1002", "shard-1", 0L), (demo.CustomerId, demo.CrmId, demo.Shard, demo.EntitlementQuantity));
        }

        /// <summary>
        /// Five users; nobody fails three checks, and creyes keeps its names, email and school id.
        /// </summary>
        [Fact]
        public async Task InvalidUsersComeWithAllTheirReasonsFromEveryDatabase()
        {
            var service = await CreateServiceAsync(Server.Host, Server.Host);

            var result = await service.GetFilteredOwInvalidUsersPagedAsync(AllRows);

            const string User = "This user does not", Email = "This user does not have a valid email address.";
            Assert.Equal(5, result.TotalCount);
            Assert.Equal(
                new[]
                {
                    $"bstone: {User} belong to an organization. {Email}", $"creyes: {Email}", $"dlee: {Email}",
                    $"nobody: {User} belong to an organization. {Email} {User} have a valid first or last name.",
                    $"tuser: {User} have a valid first or last name."
                },
                result.OwInvalidUsers.Select(u => $"{u.UserName}: {u.InvalidationReason}").OrderBy(r => r));
            var carla = result.OwInvalidUsers.Single(u => u.UserName == "creyes");
            Assert.Equal(("Carla", "Reyes", "carla@noemail.com"), (carla.FirstName, carla.LastName, carla.Email));
            Assert.Equal("10000000-0000-0000-0000-000000000003", carla.SchoolId.ToString());
        }

        /// <summary>
        /// Page 1 of size 1 is taken in each database, so two rows come back, one per database,
        /// while TotalCount sums both totals to 5.
        /// </summary>
        [Fact]
        public async Task EachDatabaseIsPagedAndTheTotalsAreSummed()
        {
            var service = await CreateServiceAsync(Server.Host, Server.Host);

            var result = await service.GetFilteredOwInvalidOrgsPagedAsync(new QueryParameters { Page = 1, PageSize = 1, SearchText = "" });

            Assert.Equal(5, result.TotalCount);
            Assert.Equal(new[] { "Cedar Ridge High", "ZZ Old Campus" }, result.OwInvalidOrgs.Select(o => o.SchoolName).OrderBy(n => n));
        }

        /// <summary>
        /// Search is applied before counting, so TotalCount drops to 1 in each query.
        /// </summary>
        [Fact]
        public async Task SearchTextKeepsOnlyTheMatchingRows()
        {
            var service = await CreateServiceAsync(Server.Host, Server.Host);
            var search = new QueryParameters { Page = 0, PageSize = 50, SearchText = "Ridge" };

            var orgs = await service.GetFilteredOwInvalidOrgsPagedAsync(search);
            // The same object is reused; the org query has completed before its SearchText
            // changes.
            search.SearchText = "noemail";
            var users = await service.GetFilteredOwInvalidUsersPagedAsync(search);

            Assert.Equal((1L, "Cedar Ridge High"), (orgs.TotalCount, orgs.OwInvalidOrgs.Single().SchoolName));
            Assert.Equal((1L, "creyes"), (users.TotalCount, users.OwInvalidUsers.Single().UserName));
        }

        /// <summary>
        /// ow_dalrolor_1 is pointed at port 1 on loopback, where nothing is expected to answer, so
        /// only ow_dalrolor_2's users dlee and nobody remain with total 2; with no hosts the list
        /// parameter is not set and both queries return nothing.
        /// </summary>
        [Fact]
        public async Task AnUnreachableDatabaseIsLeftOutAndNoListGivesNothing()
        {
            var service = await CreateServiceAsync("127.0.0.1:1", Server.Host);

            var result = await service.GetFilteredOwInvalidUsersPagedAsync(AllRows);

            Assert.Equal(2, result.TotalCount);
            Assert.Equal(new[] { "dlee", "nobody" }, result.OwInvalidUsers.Select(u => u.UserName).OrderBy(n => n));

            var unlisted = await CreateServiceAsync();
            Assert.Equal(0, (await unlisted.GetFilteredOwInvalidOrgsPagedAsync(AllRows)).TotalCount);
            Assert.Empty((await unlisted.GetFilteredOwInvalidUsersPagedAsync(AllRows)).OwInvalidUsers);
        }

        // The sample databases are made once: dropping them would break pooled connections. No host given: the default list.
        private static async Task<IOwInvalidOrgUserService> CreateServiceAsync(params string[] hosts)
        {
            // Awaiting SampleDatabases makes sure the sample databases exist before any host
            // points at them.
            var parameters = new Dictionary<string, string> { ["postgres/sync-postgres-connection-string"] = await SampleDatabases.Value };
            var databases = hosts.Select((host, i) =>
                $"{{\"database\":\"ow_dalrolor_{i + 1}\",\"host\":\"{host}\",\"username\":\"{Server.Username}\",\"password\":\"{Server.Password}\"}}");
            // With no hosts the list key is left out entirely.
            if (hosts.Length > 0)
            {
                // The entries are wrapped in an object under DatabaseConnectionList.
                parameters["dalrolor/database-connection-list"] = $"{{\"DatabaseConnectionList\":[{string.Join(",", databases)}]}}";
            }

            // Set before the provider is built, so the configuration manager reads this call's
            // list.
            TestEnvironment.SetParameters(parameters);

            var services = new ServiceCollection();
            services.AddSingleton(typeof(IConfigurationManager<>), typeof(AwsConfigurationManager<>));
            services.AddSingleton<ILoggerFactory, DatabaseLoggerFactory>();
            services.AddSingleton(sp => sp.GetRequiredService<ILoggerFactory>().CreateLogger(Guid.NewGuid()));
            services.AddOwDataServices();

            return services.BuildServiceProvider().GetRequiredService<IOwInvalidOrgUserService>();
        }
    }
}
