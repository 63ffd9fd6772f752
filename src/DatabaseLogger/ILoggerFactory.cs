/*
 * Creates a logger bound to the given Guid log id.
 */
using System;

namespace Dalrobex.Components.DatabaseLogger
{
    public interface ILoggerFactory
    {
        ILogger CreateLogger(Guid logId);
    }
}
