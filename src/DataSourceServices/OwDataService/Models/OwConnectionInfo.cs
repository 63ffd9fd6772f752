/*
 * Holds Postgres connection settings read from JSON. Each OwConnectionInfo maps lowercase keys to
 * the four values OwDataSourceManager puts into its connection string, and OwConnectionInfoList
 * holds several of them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalrobex.Components.DataSourceServices.OwDataService.Models
{
    public class OwConnectionInfo
    {
        [JsonProperty("database")]
        public string Database { get; set; }

        [JsonProperty("host")]
        public string Host { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
    }

    public class OwConnectionInfoList
    {
        /// <summary>
        /// Unlike the lowercase keys above, this JSON key keeps the property's capitalised name.
        /// </summary>
        [JsonProperty("DatabaseConnectionList")]
        public List<OwConnectionInfo> DatabaseConnectionList { get; set; }
    }
}
