/*
 * Runs a single job chosen by the first argument against a dependency-injection container that
 * wires AWS-backed configuration, a Postgres-backed logger and the ALA, LMS and OW data services.
 * It then prints the job's result as indented JSON, followed by every log entry written under this
 * run's log id. Main checks the command and builds the container and paging parameters, and
 * RunAsync maps the command to one service call. The container must exist before RunAsync runs,
 * and the log is read only after the job finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.ConfigurationManager.Common;
using Dalrobex.Components.DatabaseLogger;
using Dalrobex.Components.DataSourceServices.AlaDataService;
using Dalrobex.Components.DataSourceServices.AlaDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.LmsDataService.Extensions;
using Dalrobex.Components.DataSourceServices.LmsDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.OwDataService;
using Dalrobex.Components.DataSourceServices.OwDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.Shared.Models;
using Dalrobex.Components.SyncDatabase.Configurations;
using Dalrobex.Components.SyncDatabase.Contexts;
using Dalrobex.Components.SyncDatabase.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Dalrobex.Components.Example
{
    /// <summary>
    /// Runs one job of the components, as a caller would: example [command] [page] [page size] [search text].
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Accepted commands. RunAsync matches each one by exact string, and "config" is the only
        /// one handled by its default branch.
        /// </summary>
        private static readonly string[] Commands =
        {
            "ala-extract", "ala-invalid-orgs", "ala-invalid-users", "lms-invalid-orgs", "lms-invalid-users",
            "ow-invalid-orgs", "ow-invalid-users", "config"
        };

        public static async Task<int> Main(string[] args)
        {
            var command = args.FirstOrDefault();
            // With no arguments FirstOrDefault yields null, which Contains rejects just like an
            // unknown or differently cased name, so the usage line is printed and 1 returned
            // before any service is created.
            if (!Commands.Contains(command))
            {
                Console.WriteLine("Commands: " + string.Join(", ", Commands));
                return 1;
            }

            var services = new ServiceCollection();
            // Open generic registration: resolving IConfigurationManager<X> for any X builds an
            // AwsConfigurationManager<X>, one singleton per closed type.
            services.AddSingleton(typeof(IConfigurationManager<>), typeof(AwsConfigurationManager<>));
            services.AddSingleton<ILoggerFactory, DatabaseLoggerFactory>();
            // The ILogger singleton gets a fresh Guid once per provider, so every log call in this
            // run and the retrieval at the end share one log id and see no other run's entries.
            services.AddSingleton(provider => provider.GetRequiredService<ILoggerFactory>().CreateLogger(Guid.NewGuid()));
            services.AddPostgresDatabase();
            services.AddAlaDataServices();
            services.AddLmsDataServices();
            services.AddOwDataServices();
            // await using disposes the provider, and the disposable singletons it created, when
            // Main returns.
            await using var serviceProvider = services.BuildServiceProvider();

            // Optional positional arguments: "example ow-invalid-users 2 25 smith" gives Page 2,
            // PageSize 25 and SearchText "smith", and omitted ones default to 0, 10 and empty. A
            // non-numeric page or size makes int.Parse throw.
            var parameters = new QueryParameters
            {
                Page = args.Length > 1 ? int.Parse(args[1]) : 0,
                PageSize = args.Length > 2 ? int.Parse(args[2]) : 10,
                SearchText = args.Length > 3 ? args[3] : ""
            };

            // RunAsync returns object, so each branch's model or anonymous type is serialized by
            // its runtime shape.
            var result = await RunAsync(serviceProvider, command, parameters);
            Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));

            Console.WriteLine("Log:");
            // No since date is passed, so every entry for this run's log id is listed in time
            // order.
            foreach (var entry in await serviceProvider.GetRequiredService<ILogger>().RetrieveLogsAsync())
            {
                Console.WriteLine($"{entry.LogTime:O} {entry.Type}: {entry.Message}");
            }

            return 0;
        }

        /// <summary>
        /// Maps an already checked command to one service call; the object return type lets the
        /// branches return unrelated result types.
        /// </summary>
        private static async Task<object> RunAsync(IServiceProvider services, string command, QueryParameters parameters)
        {
            switch (command)
            {
                case "ala-extract":
                    // The extraction finishes before the sync context is queried, so the history
                    // and counts reflect the state after this run's import.
                    await services.GetRequiredService<IAlaExtractService>().ExtractAlaUsersOrgs();
                    // Only the history rows are materialized; the three tables are reported as row
                    // counts.
                    var syncContext = services.GetRequiredService<ISyncContext>();
                    return new
                    {
                        History = syncContext.AlaDataExtractionHistory.ToList(),
                        Organizations = syncContext.AlaOrganizations.Count(),
                        Users = syncContext.AlaUsers.Count(),
                        UserOrganizations = syncContext.AlaUserOrgs.Count()
                    };
                case "ala-invalid-orgs":
                    return await services.GetRequiredService<IAlaInvalidOrgUserService>().GetFilteredAlaInvalidOrgsPagedAsync(parameters);
                case "ala-invalid-users":
                    return await services.GetRequiredService<IAlaInvalidOrgUserService>().GetFilteredAlaInvalidUsersPagedAsync(parameters);
                case "lms-invalid-orgs":
                    return await services.GetRequiredService<ILmsInvalidOrgUserService>().GetFilteredLmsInvalidOrgsPagedAsync(parameters);
                case "lms-invalid-users":
                    return await services.GetRequiredService<ILmsInvalidOrgUserService>().GetFilteredLmsInvalidUsersPagedAsync(parameters);
                case "ow-invalid-orgs":
                    return await services.GetRequiredService<IOwInvalidOrgUserService>().GetFilteredOwInvalidOrgsPagedAsync(parameters);
                case "ow-invalid-users":
                    return await services.GetRequiredService<IOwInvalidOrgUserService>().GetFilteredOwInvalidUsersPagedAsync(parameters);
                // Reached only for "config", since Main rejects every other unknown command. It
                // lists, per configuration interface, the strings that its manager's
                // GetInvalidConfiguration returns.
                default:
                    return new Dictionary<string, IEnumerable<string>>
                    {
                        ["IAlaConnectionInfo"] = services.GetRequiredService<IConfigurationManager<IAlaConnectionInfo>>().GetInvalidConfiguration(),
                        ["ILmsConfiguration"] = services.GetRequiredService<IConfigurationManager<ILmsConfiguration>>().GetInvalidConfiguration(),
                        ["IOwConfiguration"] = services.GetRequiredService<IConfigurationManager<IOwConfiguration>>().GetInvalidConfiguration(),
                        ["ISyncDatabaseConfiguration"] = services.GetRequiredService<IConfigurationManager<ISyncDatabaseConfiguration>>().GetInvalidConfiguration(),
                        ["IOktaConfiguration"] = services.GetRequiredService<IConfigurationManager<IOktaConfiguration>>().GetInvalidConfiguration()
                    };
            }
        }
    }
}
