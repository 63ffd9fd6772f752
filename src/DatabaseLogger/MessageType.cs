/*
 * Kinds of log message; each EnumMember value equals the member's own name, so data-contract
 * output uses the same strings as LogEntry's JSON.
 */
using System.Runtime.Serialization;

namespace Dalrobex.Components.DatabaseLogger
{
    [DataContract(Name = "MessageType")]
    public enum MessageType
    {
        [EnumMember(Value = "Info")]
        Info,

        [EnumMember(Value = "Error")]
        Error,

        [EnumMember(Value = "Success")]
        Success,

        [EnumMember(Value = "Detail")]
        Detail,

        [EnumMember(Value = "Warning")]
        Warning
    }
}
