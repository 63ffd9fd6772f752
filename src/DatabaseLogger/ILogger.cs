/*
 * Logger contract with one write method for each of the five MessageType kinds, plus async
 * retrieval optionally limited to entries posted since a date, deletion of logs, and a health
 * check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalrobex.Components.DatabaseLogger
{
    public interface ILogger
    {
        void Info(string message);
        void Detail(string message);
        void Warning(string message);
        void Error(string message);
        void Success(string message);
        Task<List<LogEntry>> RetrieveLogsAsync(DateTime? postedSinceDate = null);
        Task DeleteLogsAsync();

        (bool ServiceHealth, string ErrorMessage) CheckServiceHealth();
    }
}
