/*
 * Shared setup for the integration tests. It recreates PostgreSQL databases from SQL scripts,
 * finds files relative to the repository root, and serves configuration parameters through one
 * SsmStandIn. It also points the AWS SDK environment variables at that SsmStandIn's port. A test
 * first calls CreateDatabaseAsync and then passes the returned connection string to SetParameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalrobex.Components.Tests
{
    /// <summary>
    /// What the tests share: the local PostgreSQL server (started by scripts/postgres.sh), the AWS Systems Manager
    /// stand-in that AwsConfigurationManager reads, and the repository's files.
    /// </summary>
    public static class TestEnvironment
    {
        /// <summary>
        /// The default names no database, so the connection lands on the server's default database,
        /// where the DROP and CREATE in CreateDatabaseAsync are issued.
        /// </summary>
        public static readonly string PostgresConnectionString =
            Environment.GetEnvironmentVariable("DALROBEX_TEST_POSTGRES") ?? "Host=localhost;Username=postgres;Password=postgres";

        /// <summary>
        /// Created on the first SetParameters call and kept for the rest of the process; its port
        /// is written into the environment at that moment.
        /// </summary>
        private static SsmStandIn.SsmStandIn _ssm;

        /// <summary>
        /// Serves exactly these parameters to every AwsConfigurationManager created from now on.
        /// </summary>
        public static void SetParameters(IDictionary<string, string> parameters)
        {
            // The environment is set only once, since the port never changes afterwards.
            if (_ssm == null)
            {
                _ssm = new SsmStandIn.SsmStandIn(parameters);
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", $"http://127.0.0.1:{_ssm.Port}");
                // The region and key variables give the AWS SDK's default resolution something to
                // find.
                Environment.SetEnvironmentVariable("AWS_REGION", "us-east-1");
                Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "test");
                Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "test");
            }

            // Clearing removes keys left by an earlier test; on the first call the constructor's
            // copies are cleared too and then written again.
            _ssm.Parameters.Clear();
            foreach (var parameter in parameters)
            {
                _ssm.Parameters[parameter.Key] = parameter.Value;
            }
        }

        /// <summary>
        /// Walks up from the test binary's directory until one holds the solution file. If no
        /// ancestor has it, the directory becomes null past the root and Path.Combine throws.
        /// </summary>
        public static string RepositoryPath(string relativePath)
        {
            var directory = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(directory, "Dalrobex.Components.slnx")))
            {
                directory = Path.GetDirectoryName(directory);
            }

            return Path.Combine(directory, relativePath);
        }

        /// <summary>
        /// Creates an empty database of that name (dropping an earlier one), runs the SQL files in it and gives its connection string.
        /// </summary>
        public static async Task<string> CreateDatabaseAsync(string name, params string[] sqlFiles)
        {
            // PostgreSQL cannot drop the database a session is connected to, so this first
            // connection uses the server's default database.
            await using (var connection = new NpgsqlConnection(PostgresConnectionString))
            {
                await connection.OpenAsync();
                await using var command = connection.CreateCommand();
                // WITH (FORCE) ends any sessions still connected to the old database, so the drop
                // does not fail on them.
                command.CommandText = $"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)";
                await command.ExecuteNonQueryAsync();
                command.CommandText = $"CREATE DATABASE \"{name}\"";
                await command.ExecuteNonQueryAsync();
            }

            // With pooling off, disposed connections really close instead of idling in a pool
            // against this database.
            var connectionString = new NpgsqlConnectionStringBuilder(PostgresConnectionString) { Database = name, Pooling = false }.ToString();
            await using (var connection = new NpgsqlConnection(connectionString))
            {
                await connection.OpenAsync();
                // Scripts run in the given order over one connection, each whole file as a single
                // command, so later files can use what earlier ones create.
                foreach (var sqlFile in sqlFiles)
                {
                    await using var command = connection.CreateCommand();
                    command.CommandText = await File.ReadAllTextAsync(RepositoryPath(sqlFile));
                    await command.ExecuteNonQueryAsync();
                }
            }

            return connectionString;
        }
    }
}
