using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Dalrobex.Components.DataSourceServices.Shared.Helpers;
using Dalrobex.Components.DataSourceServices.Shared.Models;
using Dalrobex.Components.DatabaseLogger;
 
namespace Dalrobex.Components.DataSourceServices.Shared.Implementation
{
    /// <summary>
    /// Subclasses supply the connection; this base class builds the command and runs it.
    /// </summary>
    public abstract class DataSourceManager
    {
        protected readonly ILogger _logger;

        protected DataSourceManager(ILogger logger)
        {
            _logger = logger;
        }
        
        /// <summary>
        /// Gets a connection from the implementing package's data source.
        /// It is encouraged for the implementing database manager classes to cache
        /// expensive computation
        /// </summary>
        protected abstract Task<DbConnection> GetConnectionAsync();

        /// <summary>
        /// Gets a connection string for the implementing package's data source.
        /// It is encouraged for the implementing database manager classes to cache
        /// expensive computation
        /// </summary>
        protected abstract string GetConnectionString();
        
        /// <summary>
        /// Gets a reader from the implementing package's data source via an open connection.
        /// </summary>
        protected async Task<DbDataReader> GetReaderAsync(string commandText, DbConnection connection, QueryParameters parameters = null)
        {
            var command = connection.CreateCommand();
            command.CommandText = commandText;
            command.CommandTimeout = 300;

            // if parameters are given, add them to the query
            if (parameters != null)
            {
                // The names limit, offset and searchText must match placeholders in commandText.
                // Page is zero-based: page 2 with size 25 gives offset 50.
                command.AddParameter("limit", parameters.PageSize, DbType.Int32);
                command.AddParameter("offset", parameters.Page * parameters.PageSize, DbType.Int32);
                command.AddParameter("searchText", parameters.SearchText, DbType.String);
            }

            try
            {
                // CloseConnection makes closing or disposing the reader also close the connection.
                // The caller owns the reader.
                return await command.ExecuteReaderAsync(CommandBehavior.CloseConnection);
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
                // The exception is rethrown after logging, so callers still see it.
                throw;
            }
        }
    }
}
