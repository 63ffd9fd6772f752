/*
 * A single log record that serializes through DataContract serializers and through Json.NET.
 * StringEnumConverter writes Type as its enum name, for example "Warning", rather than as a
 * number.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalrobex.Components.DatabaseLogger
{
    [DataContract]
    public class LogEntry
    {
        [DataMember]
        public string Id { set; get; }
        [JsonConverter(typeof(StringEnumConverter))]
        [DataMember]
        public MessageType Type { set; get; }
        [DataMember]
        public DateTime LogTime { set; get; }
        [DataMember]
        public string Message { set; get; }
        [DataMember]
        public string QueuedId { set; get; }
    }
}
