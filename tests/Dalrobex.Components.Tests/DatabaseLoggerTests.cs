/*
 * Exercises loggers made by DatabaseLoggerFactory, which get the sync-postgres connection string
 * through TestEnvironment parameters and AwsConfigurationManager. The tests cover storing and
 * reading entries per log id, filtering by time, and deleting one log's entries. They also cover
 * the health check against a server that does not answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.DatabaseLogger;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalrobex.Components.Tests
{
    public class DatabaseLoggerTests
    {
        /// <summary>
        /// Sets the connection string parameter before the provider is built, then registers only
        /// the configuration manager and the logger factory that the loggers need.
        /// </summary>
        private static ILoggerFactory CreateFactory(string connectionString)
        {
            TestEnvironment.SetParameters(new Dictionary<string, string> { ["postgres/sync-postgres-connection-string"] = connectionString });
            var services = new ServiceCollection();
            services.AddSingleton(typeof(IConfigurationManager<>), typeof(AwsConfigurationManager<>));
            services.AddSingleton<ILoggerFactory, DatabaseLoggerFactory>();
            return services.BuildServiceProvider().GetRequiredService<ILoggerFactory>();
        }

        /// <summary>
        /// Each call creates a new database from the sync schema, so entries written by other tests
        /// are not seen.
        /// </summary>
        private static async Task<ILoggerFactory> CreateFactoryAsync() =>
            CreateFactory(await TestEnvironment.CreateDatabaseAsync("logger_tests", "src/SyncDatabase/sync-database.sql"));

        /// <summary>
        /// Five writes, one of each type, come back in write order, all tagged with the log id as a
        /// string, and a reachable database reports (true, null).
        /// </summary>
        [Fact]
        public async Task StoresEntriesOfEachTypeAndGivesThemBackOldestFirst()
        {
            var logId = Guid.NewGuid();
            var logger = (await CreateFactoryAsync()).CreateLogger(logId);
            logger.Info("i");
            logger.Detail("d");
            logger.Warning("w");
            logger.Error("e");
            logger.Success("s");

            var entries = await logger.RetrieveLogsAsync();
            Assert.Equal(new[] { MessageType.Info, MessageType.Detail, MessageType.Warning, MessageType.Error, MessageType.Success }, entries.Select(e => e.Type));
            Assert.Equal(new[] { "i", "d", "w", "e", "s" }, entries.Select(e => e.Message));
            Assert.All(entries, e => Assert.Equal(logId.ToString(), e.QueuedId));
            Assert.Equal((true, null), logger.CheckServiceHealth());
        }

        /// <summary>
        /// since is taken between the first and second writes, so "old" is filtered out; deleting
        /// this log leaves the other log id's entry in place.
        /// </summary>
        [Fact]
        public async Task DateFiltersAndDeleteRemovesOnlyThisLogIdsEntries()
        {
            var factory = await CreateFactoryAsync();
            var logger = factory.CreateLogger(Guid.NewGuid());
            var other = factory.CreateLogger(Guid.NewGuid());
            logger.Info("old");
            var since = DateTime.UtcNow;
            logger.Info("new");
            other.Info("other");

            Assert.Equal("new", Assert.Single(await logger.RetrieveLogsAsync(since)).Message);
            await logger.DeleteLogsAsync();
            Assert.Empty(await logger.RetrieveLogsAsync());
            Assert.Equal("other", Assert.Single(await other.RetrieveLogsAsync()).Message);
        }

        [Fact]
        public void CheckServiceHealthIsFalseForAServerThatDoesNotAnswer()
        {
            // Binding to port 0 lets the system pick a free port; stopping the listener right
            // after leaves nothing answering on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Timeout=3 bounds the connection wait in seconds; the check must return false with a
            // non-empty error rather than throw.
            var (health, error) = CreateFactory($"Host=127.0.0.1;Port={port};Username=postgres;Timeout=3").CreateLogger(Guid.NewGuid()).CheckServiceHealth();
            Assert.False(health);
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
