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
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalrobex.Components.Tests
{
    public class AlaTests
    {
        private static readonly SnowflakeStandIn.SnowflakeStandIn Snowflake = new SnowflakeStandIn.SnowflakeStandIn(TestEnvironment.RepositoryPath("examples/ala-snowflake.sql"));

        private class TmpLogger : ILogger
        {
            public void Info(string m) { } public void Detail(string m) { } public void Warning(string m) { } public void Error(string m) => Console.WriteLine(m); public void Success(string m) { }
            public Task<List<LogEntry>> RetrieveLogsAsync(DateTime? d = null) => null; public Task DeleteLogsAsync() => null; public (bool, string) CheckServiceHealth() => (true, null);
        }

        private static ServiceProvider Resolve(int snowflakePort)
        {
            TestEnvironment.SetParameters(new Dictionary<string, string>
            {
                ["ala/snowflake-host"] = $"localhost;port={snowflakePort};scheme=http",
                ["ala/snowflake-user"] = "ala",
                ["ala/snowflake-password"] = "secret",
                ["ala/snowflake-database"] = "ANALYTICS_PROD",
                ["ala/snowflake-schema"] = "DIM_MODEL"
            });
            var services = new ServiceCollection();
            services.AddSingleton(typeof(IConfigurationManager<>), typeof(AwsConfigurationManager<>));
            services.AddSingleton<ILogger>(new TmpLogger());
            services.AddAlaDataServices();
            return services.BuildServiceProvider();
        }

        private static string Sorted(string reasons) => string.Join(" ", Regex.Split(reasons, @"(?<=\.) ").OrderBy(r => r, StringComparer.Ordinal));

        [Fact]
        public async Task InvalidOrgsComeOnceWithAllTheirReasons()
        {
            using var provider = Resolve(Snowflake.Port);
            var result = await provider.GetRequiredService<IAlaInvalidOrgUserService>()
                .GetFilteredAlaInvalidOrgsPagedAsync(new QueryParameters { PageSize = 10, SearchText = "" });

            Assert.Equal(4, result.TotalCount);
            Assert.Equal(new long[] { 5, 3, 4, 6 }, result.AlaInvalidOrgs.Select(o => o.OrgId));
            Assert.Equal(new[]
            {
                "This organization is not active.",
                "This organization does not have a valid name.",
                "This child organization does not have a parent organization. This organization does not have demograph data.",
                "This organization does not have a valid category. This organization does not have a valid type."
            }, result.AlaInvalidOrgs.Select(o => Sorted(o.InvalidationReason)));
            Assert.Equal(new[] { false, true, true, true }, result.AlaInvalidOrgs.Select(o => o.IsActive));
            Assert.Equal(99, result.AlaInvalidOrgs.ElementAt(2).ParentOrgId);
        }

        [Fact]
        public async Task InvalidUsersComeOnceWithAllTheirReasonsAndUsersWithoutOrganizationAreListed()
        {
            using var provider = Resolve(Snowflake.Port);
            var result = await provider.GetRequiredService<IAlaInvalidOrgUserService>()
                .GetFilteredAlaInvalidUsersPagedAsync(new QueryParameters { PageSize = 10, SearchText = "" });

            Assert.Equal(4, result.TotalCount);
            Assert.Equal(new long[] { 4, 5, 3, 0 }, result.AlaInvalidUsers.Select(u => u.UserId));
            Assert.Equal(new[]
            {
                "This user does not belong to an organization.",
                "This user does not have a valid first or last name.",
                "This user does not have a valid email address. This user does not have a valid first or last name.",
                "This user does not have a valid ID."
            }, result.AlaInvalidUsers.Select(u => Sorted(u.InvalidationReason)));
            Assert.Equal(8, result.AlaInvalidUsers.First().GradeLevel);
        }

        [Fact]
        public async Task PageAndPageSizeChooseTheWindowAndSearchTextFilters()
        {
            using var provider = Resolve(Snowflake.Port);
            var service = provider.GetRequiredService<IAlaInvalidOrgUserService>();

            var orgs = await service.GetFilteredAlaInvalidOrgsPagedAsync(new QueryParameters { Page = 1, PageSize = 2, SearchText = "" });
            Assert.Equal("4: 4 6", $"{orgs.TotalCount}: {string.Join(" ", orgs.AlaInvalidOrgs.Select(o => o.OrgId))}");
            orgs = await service.GetFilteredAlaInvalidOrgsPagedAsync(new QueryParameters { PageSize = 2, SearchText = "Valley" });
            Assert.Equal("1: 6", $"{orgs.TotalCount}: {string.Join(" ", orgs.AlaInvalidOrgs.Select(o => o.OrgId))}");

            var users = await service.GetFilteredAlaInvalidUsersPagedAsync(new QueryParameters { Page = 1, PageSize = 2, SearchText = "" });
            Assert.Equal("4: 3 0", $"{users.TotalCount}: {string.Join(" ", users.AlaInvalidUsers.Select(u => u.UserId))}");
            users = await service.GetFilteredAlaInvalidUsersPagedAsync(new QueryParameters { PageSize = 2, SearchText = "Cruz" });
            Assert.Equal("1: 4", $"{users.TotalCount}: {string.Join(" ", users.AlaInvalidUsers.Select(u => u.UserId))}");
        }
    }
}
