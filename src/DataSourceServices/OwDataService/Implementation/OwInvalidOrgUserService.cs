/*
 * Finds invalid organizations and users across every database named in the OW configuration's
 * connection list. Each public method builds one SQL text, runs it concurrently on each connection
 * through the data-source manager, reads the rows into models and merges them under a lock. Paging
 * and search run inside each database's query, so the merged list holds one page from each
 * database, appended in the order the databases finish. TotalCount is the sum of the per-database
 * counts, and connections for which the manager returns no reader add nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.DataSourceServices.OwDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.OwDataService.Models;
using Dalrobex.Components.DataSourceServices.Shared.Helpers;
using Dalrobex.Components.DataSourceServices.Shared.Models;
using Newtonsoft.Json;

namespace Dalrobex.Components.DataSourceServices.OwDataService.Implementation
{
    public sealed class OwInvalidOrgUserService : IOwInvalidOrgUserService
    {
        /// <summary>
        /// Kept from construction; only its connection-list JSON is used, read anew on every call.
        /// </summary>
        private readonly IOwConfiguration _configuration;
        private readonly IOwDataSourceManager _owDataSourceManager;

        public OwInvalidOrgUserService(IConfigurationManager<IOwConfiguration> configurationManager, IOwDataSourceManager owDataSourceManager)
        {
            _configuration = configurationManager.Configuration;
            _owDataSourceManager = owDataSourceManager;
        }

        /// <summary>
        /// Merges one page of invalid organizations from each configured database with the summed
        /// total. With no databases listed, the result is empty with TotalCount 0.
        /// </summary>
        public async Task<OwInvalidOrgsResultModel> GetFilteredOwInvalidOrgsPagedAsync(QueryParameters parameters)
        {
            var commandText = GetOwInvalidOrgsCommandText();
            var invalidOrgs = new List<OwInvalidOrgModel>();
            // A long, because the per-database counts are added together.
            long totalCount = 0;
            // The per-connection lambdas run concurrently and List<T> is not thread-safe, so the
            // list and the total are changed only under this lock.
            var resultsLock = new object();

            // One task per connection. WhenAll waits for all of them, and an exception from any
            // one is rethrown here after the rest complete.
            await Task.WhenAll(GetConnectionInfoList().Select(async connectionInfo =>
            {
                // A using statement accepts a null reader, so disposal needs no separate check.
                using (var reader = await _owDataSourceManager.TryGetReaderAsync(commandText, connectionInfo, parameters))
                {
                    // A null reader means the manager produced nothing for this connection, so it
                    // contributes no rows and no count.
                    if (reader == null)
                    {
                        return;
                    }

                    // Rows are read outside the lock so the databases are read in parallel; only
                    // the merge is serialized.
                    var (fetchedInvalidOrgs, fetchedTotalCount) = await FetchOwInvalidOrgsAsync(reader);

                    lock (resultsLock)
                    {
                        invalidOrgs.AddRange(fetchedInvalidOrgs);
                        // For example, 40 matches in one database and 7 in another give TotalCount
                        // 47, even though the list holds at most one page from each.
                        totalCount += fetchedTotalCount;
                    }
                }
            }));

            return new OwInvalidOrgsResultModel
            {
                OwInvalidOrgs = invalidOrgs,
                TotalCount = totalCount
            };
        }

        /// <summary>
        /// Same flow as the organization method, using the user query and the user reader.
        /// </summary>
        public async Task<OwInvalidUsersResultModel> GetFilteredOwInvalidUsersPagedAsync(QueryParameters parameters)
        {
            var commandText = GetOwInvalidUsersCommandText();
            var invalidUsers = new List<OwInvalidUserModel>();
            long totalCount = 0;
            var resultsLock = new object();

            await Task.WhenAll(GetConnectionInfoList().Select(async connectionInfo =>
            {
                using (var reader = await _owDataSourceManager.TryGetReaderAsync(commandText, connectionInfo, parameters))
                {
                    if (reader == null)
                    {
                        return;
                    }

                    var (fetchedInvalidUsers, fetchedTotalCount) = await FetchOwInvalidUsersAsync(reader);

                    lock (resultsLock)
                    {
                        invalidUsers.AddRange(fetchedInvalidUsers);
                        totalCount += fetchedTotalCount;
                    }
                }
            }));

            return new OwInvalidUsersResultModel
            {
                OwInvalidUsers = invalidUsers,
                TotalCount = totalCount
            };
        }

        /// <summary>
        /// A JSON null, or a missing or null DatabaseConnectionList, yields an empty list, so no
        /// query runs. Malformed JSON throws from the deserializer.
        /// </summary>
        private IEnumerable<OwConnectionInfo> GetConnectionInfoList()
        {
            var connectionInfoList = JsonConvert.DeserializeObject<OwConnectionInfoList>(_configuration.DalroLorDatabaseConnectionList);

            return connectionInfoList?.DatabaseConnectionList ?? new List<OwConnectionInfo>();
        }

        /// <summary>
        /// PostgreSQL text. CONCAT_WS joins the non-NULL reasons with single spaces and returns ''
        /// when no CASE matches, which the outer WHERE then drops. ILIKE ANY is a case-insensitive
        /// match against any pattern in the array, applied to the school, also-known-as and
        /// customer names run together, so a school named "Zz Old Campus" is flagged by 'ZZ%'.
        /// COUNT(*) OVER () is taken before LIMIT/OFFSET, so every returned row carries the count
        /// of all matches as a bigint. The search uses case-sensitive LIKE over the id and names.
        /// </summary>
        private static string GetOwInvalidOrgsCommandText()
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT *, COUNT(*) OVER () AS TOTAL_COUNT");
            sb.AppendLine("FROM (SELECT O.*, CONCAT_WS(' ',");
            sb.AppendLine("CASE WHEN LENGTH(COALESCE(O.SCHOOL_NAME, '')) < 2");
            sb.AppendLine("OR COALESCE(O.SCHOOL_NAME, '') || COALESCE(O.SCHOOL_AKA_NAME, '') || COALESCE(O.CUSTOMER_NAME, '') ILIKE ANY (ARRAY[");
            sb.AppendLine("'%demo%', '%archive%', '%delete%', '%disable%', '%internal%', '%test%', '%training%', '%playground%', 'ZZ%'])");
            sb.AppendLine("THEN 'This organization does not have a valid name.' END,");
            // A missing account id or CRM id marks the organization invalid on its own, whatever
            // its name.
            sb.AppendLine("CASE WHEN O.ACCOUNT_ID IS NULL OR O.CRM_ID IS NULL");
            sb.AppendLine("THEN 'This organization does not have a CRM account.' END,");
            sb.AppendLine("CASE WHEN COALESCE(O.ENTITLEMENT_QUANTITY, 0) < 1");
            sb.AppendLine("THEN 'This organization does not have an entitlement.' END,");
            // A NULL channel is caught by IS NULL, since comparing NULL with 'Internal' is never
            // true.
            sb.AppendLine("CASE WHEN O.SALES_CHANNEL_TYPE IS NULL OR O.SALES_CHANNEL_TYPE = 'Internal'");
            sb.AppendLine("THEN 'This organization does not have a valid sales channel.' END) AS INVALIDATION_REASON");
            sb.AppendLine("FROM ORGS O) IO");
            sb.AppendLine("WHERE INVALIDATION_REASON <> ''");
            sb.AppendLine("AND (@searchText = '' OR SCHOOL_ID || COALESCE(SCHOOL_NAME, '') || COALESCE(CUSTOMER_NAME, '') LIKE '%' || @searchText || '%')");
            sb.AppendLine("ORDER BY SCHOOL_NAME, SCHOOL_ID");
            sb.AppendLine("LIMIT @limit OFFSET @offset");

            return sb.ToString();
        }

        /// <summary>
        /// Selects only U.* so the joined organization adds no duplicate column names. The LEFT
        /// OUTER JOIN keeps users whose SCHOOL_ID matches no organization; for them O.SCHOOL_ID is
        /// NULL, which gives the first reason. COALESCE turns a NULL email or name into '', so a
        /// missing email fails the '%_@_%._%' shape and two missing names match the '' array
        /// element. In '%do_not_use%' each underscore is a single-character wildcard, so "do not
        /// use" matches as well.
        /// </summary>
        private static string GetOwInvalidUsersCommandText()
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT *, COUNT(*) OVER () AS TOTAL_COUNT");
            sb.AppendLine("FROM (SELECT U.*, CONCAT_WS(' ',");
            sb.AppendLine("CASE WHEN O.SCHOOL_ID IS NULL");
            sb.AppendLine("THEN 'This user does not belong to an organization.' END,");
            sb.AppendLine("CASE WHEN COALESCE(U.EMAIL, '') NOT LIKE '%_@_%._%' OR U.EMAIL ILIKE ANY (ARRAY[");
            sb.AppendLine("'%@test.%', '%demo%', '%@email.%', '%@example.%', '%@noemail.%', '%@nomail.%', '%@none.%', '%@null.%', '%..%'])");
            sb.AppendLine("THEN 'This user does not have a valid email address.' END,");
            sb.AppendLine("CASE WHEN COALESCE(U.FIRST_NAME, '') || COALESCE(U.LAST_NAME, '') ILIKE ANY (ARRAY['', '%demo%', '%test%', '%do_not_use%'])");
            sb.AppendLine("THEN 'This user does not have a valid first or last name.' END) AS INVALIDATION_REASON");
            sb.AppendLine("FROM USERS U");
            sb.AppendLine("LEFT OUTER JOIN ORGS O ON U.SCHOOL_ID = O.SCHOOL_ID) IU");
            sb.AppendLine("WHERE INVALIDATION_REASON <> ''");
            // As with organizations, the search is case-sensitive LIKE over the id, user name,
            // names and email run together without separators.
            sb.AppendLine("AND (@searchText = '' OR USER_ID || COALESCE(USER_NAME, '') || COALESCE(FIRST_NAME, '') || COALESCE(LAST_NAME, '') || COALESCE(EMAIL, '') LIKE '%' || @searchText || '%')");
            sb.AppendLine("ORDER BY FIRST_NAME, LAST_NAME, USER_ID");
            sb.AppendLine("LIMIT @limit OFFSET @offset");

            return sb.ToString();
        }

        /// <summary>
        /// Ordinals are looked up once before the loop, and a column missing from the query makes
        /// GetOrdinal throw. CUSTOMER_ID, INVALIDATION_REASON and SCHOOL_ID are read directly as
        /// required values; the rest go through DataSourceHelper.GetNullableFieldValueAsync.
        /// </summary>
        private static async Task<(IEnumerable<OwInvalidOrgModel>, long)> FetchOwInvalidOrgsAsync(DbDataReader reader)
        {
            var accountIdOrdinal = reader.GetOrdinal("ACCOUNT_ID");
            var crmIdOrdinal = reader.GetOrdinal("CRM_ID");
            var customerIdOrdinal = reader.GetOrdinal("CUSTOMER_ID");
            var customerNameOrdinal = reader.GetOrdinal("CUSTOMER_NAME");
            var dnsNameOrdinal = reader.GetOrdinal("DNS_NAME");
            var entitlementQuantityOrdinal = reader.GetOrdinal("ENTITLEMENT_QUANTITY");
            var invalidationReasonOrdinal = reader.GetOrdinal("INVALIDATION_REASON");
            var productTypeOrdinal = reader.GetOrdinal("PRODUCT_TYPE");
            var realmNameOrdinal = reader.GetOrdinal("REALM_NAME");
            var salesChannelTypeOrdinal = reader.GetOrdinal("SALES_CHANNEL_TYPE");
            var schoolAkaNameOrdinal = reader.GetOrdinal("SCHOOL_AKA_NAME");
            var schoolIdOrdinal = reader.GetOrdinal("SCHOOL_ID");
            var schoolNameOrdinal = reader.GetOrdinal("SCHOOL_NAME");
            var shardOrdinal = reader.GetOrdinal("SHARD");
            var stateOrdinal = reader.GetOrdinal("STATE");
            var totalCountOrdinal = reader.GetOrdinal("TOTAL_COUNT");

            var totalCount = 0L;
            var orgs = new List<OwInvalidOrgModel>();

            while (await reader.ReadAsync())
            {
                // Every row carries the same window count, so keeping the last one is enough. When
                // the page has no rows, as when the offset is past the last match, the total stays
                // 0.
                totalCount = await reader.GetFieldValueAsync<long>(totalCountOrdinal);

                orgs.Add(new OwInvalidOrgModel
                {
                    AccountId = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, accountIdOrdinal),
                    CrmId = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, crmIdOrdinal),
                    CustomerId = await reader.GetFieldValueAsync<long>(customerIdOrdinal),
                    CustomerName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, customerNameOrdinal),
                    DnsName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, dnsNameOrdinal),
                    EntitlementQuantity = await DataSourceHelper.GetNullableFieldValueAsync<long?>(reader, entitlementQuantityOrdinal),
                    InvalidationReason = await reader.GetFieldValueAsync<string>(invalidationReasonOrdinal),
                    ProductType = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, productTypeOrdinal),
                    RealmName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, realmNameOrdinal),
                    SalesChannelType = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, salesChannelTypeOrdinal),
                    SchoolAkaName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, schoolAkaNameOrdinal),
                    SchoolId = await reader.GetFieldValueAsync<Guid>(schoolIdOrdinal),
                    SchoolName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, schoolNameOrdinal),
                    Shard = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, shardOrdinal),
                    State = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, stateOrdinal)
                });
            }

            return (orgs, totalCount);
        }

        /// <summary>
        /// Same pattern as the organization reader. SchoolId is read as nullable, while UserId and
        /// INVALIDATION_REASON are read as required values.
        /// </summary>
        private static async Task<(IEnumerable<OwInvalidUserModel>, long)> FetchOwInvalidUsersAsync(DbDataReader reader)
        {
            var emailOrdinal = reader.GetOrdinal("EMAIL");
            var firstNameOrdinal = reader.GetOrdinal("FIRST_NAME");
            var invalidationReasonOrdinal = reader.GetOrdinal("INVALIDATION_REASON");
            var lastNameOrdinal = reader.GetOrdinal("LAST_NAME");
            var schoolIdOrdinal = reader.GetOrdinal("SCHOOL_ID");
            var totalCountOrdinal = reader.GetOrdinal("TOTAL_COUNT");
            var userIdOrdinal = reader.GetOrdinal("USER_ID");
            var userNameOrdinal = reader.GetOrdinal("USER_NAME");

            var totalCount = 0L;
            var users = new List<OwInvalidUserModel>();

            while (await reader.ReadAsync())
            {
                totalCount = await reader.GetFieldValueAsync<long>(totalCountOrdinal);

                users.Add(new OwInvalidUserModel
                {
                    Email = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, emailOrdinal),
                    FirstName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, firstNameOrdinal),
                    InvalidationReason = await reader.GetFieldValueAsync<string>(invalidationReasonOrdinal),
                    LastName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, lastNameOrdinal),
                    SchoolId = await DataSourceHelper.GetNullableFieldValueAsync<Guid?>(reader, schoolIdOrdinal),
                    UserId = await reader.GetFieldValueAsync<Guid>(userIdOrdinal),
                    UserName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, userNameOrdinal)
                });
            }

            return (users, totalCount);
        }
    }
}
