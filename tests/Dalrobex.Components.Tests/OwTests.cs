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
        private static readonly Lazy<Task> SampleDatabases = new Lazy<Task>(async () =>
        {
            await TestEnvironment.CreateDatabaseAsync("ow_dalrolor_1", "examples/dalrolor-1.sql");
            await TestEnvironment.CreateDatabaseAsync("ow_dalrolor_2", "examples/dalrolor-2.sql");
        });

        private static readonly QueryParameters AllRows = new QueryParameters { Page = 0, PageSize = 50, SearchText = "" };

        [Fact]
        public async Task InvalidOrgsComeWithAllTheirReasonsFromEveryDatabase()
        {
            var service = await CreateServiceAsync(Database("ow_dalrolor_1"), Database("ow_dalrolor_2"));

            var result = await service.GetFilteredOwInvalidOrgsPagedAsync(AllRows);

            Assert.Equal(5, result.TotalCount);
            var reasons = result.OwInvalidOrgs.ToDictionary(o => o.SchoolName, o => o.InvalidationReason);
            Assert.Equal(
                new[] { "Birch Academy", "Cedar Ridge High", "Demo School", "Pine Hill Elementary", "ZZ Old Campus" },
                reasons.Keys.OrderBy(n => n));
            Assert.Equal("This organization does not have a valid name. This organization does not have an entitlement.", reasons["Demo School"]);
            Assert.Equal("This organization does not have a CRM account.", reasons["Cedar Ridge High"]);
            Assert.Equal("This organization does not have a valid sales channel.", reasons["Birch Academy"]);
            Assert.Equal("This organization does not have an entitlement.", reasons["Pine Hill Elementary"]);
            var demo = result.OwInvalidOrgs.Single(o => o.SchoolName == "Demo School");
            Assert.Equal((1002L, "CRM-1002", "shard-1", 0L), (demo.CustomerId, demo.CrmId, demo.Shard, demo.EntitlementQuantity));
        }

        [Fact]
        public async Task InvalidUsersComeWithAllTheirReasonsFromEveryDatabase()
        {
            var service = await CreateServiceAsync(Database("ow_dalrolor_1"), Database("ow_dalrolor_2"));

            var result = await service.GetFilteredOwInvalidUsersPagedAsync(AllRows);

            Assert.Equal(5, result.TotalCount);
            var reasons = result.OwInvalidUsers.ToDictionary(u => u.UserName, u => u.InvalidationReason);
            Assert.Equal(new[] { "bstone", "creyes", "dlee", "nobody", "tuser" }, reasons.Keys.OrderBy(n => n));
            Assert.Equal("This user does not belong to an organization. This user does not have a valid email address.", reasons["bstone"]);
            Assert.Equal(
                "This user does not belong to an organization. This user does not have a valid email address. This user does not have a valid first or last name.",
                reasons["nobody"]);
            Assert.Equal("This user does not have a valid email address.", reasons["creyes"]);
            Assert.Equal("This user does not have a valid email address.", reasons["dlee"]);
            Assert.Equal("This user does not have a valid first or last name.", reasons["tuser"]);
            var carla = result.OwInvalidUsers.Single(u => u.UserName == "creyes");
            Assert.Equal(("Carla", "Reyes", "carla@noemail.com"), (carla.FirstName, carla.LastName, carla.Email));
            Assert.Equal("10000000-0000-0000-0000-000000000003", carla.SchoolId.ToString());
        }

        [Fact]
        public async Task EachDatabaseIsPagedAndTheTotalsAreSummed()
        {
            var service = await CreateServiceAsync(Database("ow_dalrolor_1"), Database("ow_dalrolor_2"));

            var result = await service.GetFilteredOwInvalidOrgsPagedAsync(new QueryParameters { Page = 1, PageSize = 1, SearchText = "" });

            Assert.Equal(5, result.TotalCount);
            Assert.Equal(new[] { "Cedar Ridge High", "ZZ Old Campus" }, result.OwInvalidOrgs.Select(o => o.SchoolName).OrderBy(n => n));
        }

        [Fact]
        public async Task SearchTextKeepsOnlyTheMatchingRows()
        {
            var service = await CreateServiceAsync(Database("ow_dalrolor_1"), Database("ow_dalrolor_2"));
            var search = new QueryParameters { Page = 0, PageSize = 50, SearchText = "Ridge" };

            var orgs = await service.GetFilteredOwInvalidOrgsPagedAsync(search);
            search.SearchText = "noemail";
            var users = await service.GetFilteredOwInvalidUsersPagedAsync(search);

            Assert.Equal((1L, "Cedar Ridge High"), (orgs.TotalCount, orgs.OwInvalidOrgs.Single().SchoolName));
            Assert.Equal((1L, "creyes"), (users.TotalCount, users.OwInvalidUsers.Single().UserName));
        }

        [Fact]
        public async Task AnUnreachableDatabaseIsLeftOutAndNoListGivesNothing()
        {
            var service = await CreateServiceAsync(Database("ow_dalrolor_1", "127.0.0.1:1"), Database("ow_dalrolor_2"));

            var result = await service.GetFilteredOwInvalidUsersPagedAsync(AllRows);

            Assert.Equal(2, result.TotalCount);
            Assert.Equal(new[] { "dlee", "nobody" }, result.OwInvalidUsers.Select(u => u.UserName).OrderBy(n => n));

            var unlisted = await CreateServiceAsync();
            Assert.Equal(0, (await unlisted.GetFilteredOwInvalidOrgsPagedAsync(AllRows)).TotalCount);
            Assert.Empty((await unlisted.GetFilteredOwInvalidUsersPagedAsync(AllRows)).OwInvalidUsers);
        }

        private static string Database(string name, string host = null)
        {
            var server = new NpgsqlConnectionStringBuilder(TestEnvironment.PostgresConnectionString);
            return $"{{\"database\":\"{name}\",\"host\":\"{host ?? server.Host}\",\"username\":\"{server.Username}\",\"password\":\"{server.Password}\"}}";
        }

        /// <summary>
        /// The DalroLor sample databases (made once: dropping them would break pooled connections) and a service reading the listed ones (none listed: the default configuration).
        /// </summary>
        private static async Task<IOwInvalidOrgUserService> CreateServiceAsync(params string[] databases)
        {
            await SampleDatabases.Value;
            var parameters = new Dictionary<string, string>();
            if (databases.Length > 0)
            {
                parameters["dalrolor/database-connection-list"] = $"{{\"DatabaseConnectionList\":[{string.Join(",", databases)}]}}";
            }

            TestEnvironment.SetParameters(parameters);

            var services = new ServiceCollection();
            services.AddSingleton(typeof(IConfigurationManager<>), typeof(AwsConfigurationManager<>));
            services.AddSingleton<ILogger, TemporaryLogger>();
            services.AddOwDataServices();

            return services.BuildServiceProvider().GetRequiredService<IOwInvalidOrgUserService>();
        }

        // TEMPORARY until the DatabaseLogger lands on main.
        private sealed class TemporaryLogger : ILogger
        {
            public void Info(string message) { }
            public void Detail(string message) { }
            public void Warning(string message) { }
            public void Error(string message) { }
            public void Success(string message) { }
            public Task<List<LogEntry>> RetrieveLogsAsync(DateTime? postedSinceDate = null) => null;
            public Task DeleteLogsAsync() => null;
            public (bool ServiceHealth, string ErrorMessage) CheckServiceHealth() => default;
        }
    }
}
