/*
 * Loads invalid Lms organizations and users through ILmsDataSourceManager and maps each row into
 * result models. Organizations come from one reporting server. Users are queried from a range of
 * realm servers in parallel, one connection per realm, and merged under a lock. Both paths pass
 * the same QueryParameters to the query and treat a null reader as a server that returned nothing.
 * Each Fetch helper looks up column ordinals once, reads rows into a list and keeps the TotalCount
 * column from the last row read.
 */
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.DataSourceServices.LmsDataService.Extensions;
using Dalrobex.Components.DataSourceServices.LmsDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.LmsDataService.Models;
using Dalrobex.Components.DataSourceServices.Shared.Helpers;
using Dalrobex.Components.DataSourceServices.Shared.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using static Dalrobex.Components.DataSourceServices.LmsDataService.Constants;

namespace Dalrobex.Components.DataSourceServices.LmsDataService.Implementation
{
    public sealed class LmsInvalidOrgUserService : ILmsInvalidOrgUserService
    {
        /// <summary>
        /// Read once from the configuration manager in the constructor; supplies credentials and
        /// server names for every query.
        /// </summary>
        private readonly ILmsConfiguration _configuration;
        private readonly ILmsDataSourceManager _lmsDataSourceManager;

        public async Task<LmsInvalidOrgsResultModel> GetFilteredLmsInvalidOrgsPagedAsync(QueryParameters parameters)
        {
            var commandText = Resources.LmsInvalidOrgsQuery;
            var invalidOrgs = new List<LmsInvalidOrgModel>();
            // Stays 0 when the reader is null or the query returns no rows.
            long totalCount = 0;

            // Organizations use the single reporting server name rather than a realm server.
            var connectionInfo = new LmsConnectionInfo
            {
                Password = _configuration.ZoneCLmsReportingPassword,
                ServerName = _configuration.ZoneCLmsReportingServerName,
                Username = _configuration.ZoneCLmsReportingUsername
            };

            using (var reader = await _lmsDataSourceManager.TryGetReaderAsync(commandText, connectionInfo, parameters))
            {
                if (reader != null)
                {
                    var (fetchedInvalidOrgs, fetchedTotalCount) = await FetchLmsInvalidOrgsAsync(reader);

                    // A fetched count of zero, as when no rows were read, leaves the result empty.
                    if (fetchedTotalCount > 0)
                    {
                        invalidOrgs.AddRange(fetchedInvalidOrgs);
                        totalCount += fetchedTotalCount;
                    }
                }
            }

            return new LmsInvalidOrgsResultModel
            {
                LmsInvalidOrgs = invalidOrgs,
                TotalCount = totalCount
            };
        }

        private static async Task<(IEnumerable<LmsInvalidOrgModel>, long)> FetchLmsInvalidOrgsAsync(DbDataReader reader)
        {
            // Ordinals are resolved once by name so that each row is read by index; a column
            // missing from the query fails here, before any row is read.
            var customerTypeOrdinal = reader.GetOrdinal("CustomerType");
            var dateCreatedOrdinal = reader.GetOrdinal("DateCreated");
            var descriptionOrdinal = reader.GetOrdinal("Description");
            var districtIdOrdinal = reader.GetOrdinal("DistrictID");
            var externalIdOrdinal = reader.GetOrdinal("ExternalID");
            var idOrdinal = reader.GetOrdinal("ID");
            var invalidationReasonsOrdinal = reader.GetOrdinal("InvalidationReasons");
            var nameOrdinal = reader.GetOrdinal("Name");
            var nweaOrdinal = reader.GetOrdinal("NWEA");
            var realmOrdinal = reader.GetOrdinal("Realm");
            var renaissanceOrdinal = reader.GetOrdinal("Renaissance");
            var scantronOrdinal = reader.GetOrdinal("Scantron");
            var stateOrdinal = reader.GetOrdinal("State");
            var tagsOrdinal = reader.GetOrdinal("Tags");
            var totalCountOrdinal = reader.GetOrdinal("TotalCount");
            long totalCount = 0;

            var orgs = new List<LmsInvalidOrgModel>();
            while (await reader.ReadAsync())
            {
                // TotalCount must be an int column. It is overwritten on each row, so the last
                // row's value is returned, or 0 when there are no rows.
                totalCount = await reader.GetFieldValueAsync<int>(totalCountOrdinal);
                // DistrictID, ExternalID and Realm arrive as ints and are stored as strings, with
                // Realm padded to two digits (3 gives "03"). Tags is read through
                // DataSourceHelper.GetNullableFieldValueAsync, while every other column uses
                // GetFieldValueAsync directly.
                orgs.Add(new LmsInvalidOrgModel
                {
                    CustomerType = await reader.GetFieldValueAsync<string>(customerTypeOrdinal),
                    DateCreated = await reader.GetFieldValueAsync<DateTime>(dateCreatedOrdinal),
                    Description = await reader.GetFieldValueAsync<string>(descriptionOrdinal),
                    DistrictId = (await reader.GetFieldValueAsync<int>(districtIdOrdinal)).ToString(),
                    ExternalId = (await reader.GetFieldValueAsync<int>(externalIdOrdinal)).ToString(),
                    Id = await reader.GetFieldValueAsync<string>(idOrdinal),
                    InvalidationReason = await reader.GetFieldValueAsync<string>(invalidationReasonsOrdinal),
                    Name = await reader.GetFieldValueAsync<string>(nameOrdinal),
                    Nwea = await reader.GetFieldValueAsync<bool>(nweaOrdinal),
                    Realm = (await reader.GetFieldValueAsync<int>(realmOrdinal)).ToRealmString(),
                    Renaissance = await reader.GetFieldValueAsync<bool>(renaissanceOrdinal),
                    Scantron = await reader.GetFieldValueAsync<bool>(scantronOrdinal),
                    State = await reader.GetFieldValueAsync<string>(stateOrdinal),
                    Tags = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, tagsOrdinal)
                });
            }

            return (orgs, totalCount);
        }

        public LmsInvalidOrgUserService(IConfigurationManager<ILmsConfiguration> configurationManager, ILmsDataSourceManager lmsDataSourceManager)
        {
            _configuration = configurationManager.Configuration;
            _lmsDataSourceManager = lmsDataSourceManager;
        }

        public async Task<LmsInvalidUsersResultModel> GetFilteredLmsInvalidUsersPagedAsync(QueryParameters parameters)
        {
            var realmMinimum = _configuration.LmsRealmMinimum;
            // The realm range starts at LmsRealmMinimum and has LmsRealmMaximum - 2 entries, so
            // minimum 1 and maximum 10 give a count of 8 and realms 1 through 8 are queried. A
            // maximum below 2 makes the count negative, and Enumerable.Range throws.
            var realmCount = _configuration.LmsRealmMaximum - 2;
            var commandText = Resources.LmsInvalidUsersQuery;
            var invalidUsers = new List<LmsInvalidUserModel>();
            long totalCount = 0;
            // Guards invalidUsers and totalCount, which all the concurrent realm tasks below write
            // to; List<T> is not thread-safe.
            var resultsLock = new object();

            // Starts one async task per realm and waits for all of them. Results are appended in
            // completion order, so users are not grouped in realm order.
            await Task.WhenAll(Enumerable.Range(realmMinimum, realmCount).Select(async realm =>
            {
                var realmString = realm.ToRealmString();

                // Every occurrence of "00" in the configured realm server name is replaced with
                // the padded realm, so realm 7 turns "00" into "07". The credentials are the same
                // reporting ones used for organizations.
                var connectionInfo = new LmsConnectionInfo
                {
                    Password = _configuration.ZoneCLmsReportingPassword,
                    ServerName = _configuration.ZoneCLmsRealmServerName.Replace("00", realmString),
                    Username = _configuration.ZoneCLmsReportingUsername
                };

                using (var reader = await _lmsDataSourceManager.TryGetReaderAsync(commandText, connectionInfo, parameters))
                {
                    // A failed connection or query yields null, and that realm is skipped without
                    // failing the others.
                    if (reader == null)
                    {
                        return;
                    }

                    // The realm string is stamped on each user, since none of the columns read
                    // identifies the realm.
                    var (fetchedInvalidUsers, fetchedTotalCount) = await FetchLmsInvalidUsersAsync(reader, realmString);

                    if (fetchedTotalCount > 0)
                    {
                        lock (resultsLock)
                        {
                            invalidUsers.AddRange(fetchedInvalidUsers);
                            // Counts from each realm are summed, so the total covers every realm
                            // that returned rows.
                            totalCount += fetchedTotalCount;
                        }
                    }
                }
            }));

            return new LmsInvalidUsersResultModel
            {
                LmsInvalidUsers = invalidUsers,
                TotalCount = totalCount
            };
        }

        /// <summary>
        /// Follows the same pattern as the organization reader: ordinals are looked up once,
        /// TotalCount is taken from the last row, and RealmName comes from the argument rather than
        /// a column.
        /// </summary>
        private static async Task<(IEnumerable<LmsInvalidUserModel>, long)> FetchLmsInvalidUsersAsync(DbDataReader reader, string realm)
        {
            var districtOrgIdOrdinal = reader.GetOrdinal("DistrictID");
            var emailOrdinal = reader.GetOrdinal("Email");
            var groupIdOrdinal = reader.GetOrdinal("GroupID");
            var idOrdinal = reader.GetOrdinal("ID");
            var invalidationReasonsOrdinal = reader.GetOrdinal("InvalidationReasons");
            var nameOrdinal = reader.GetOrdinal("FullName");
            var orgIdOrdinal = reader.GetOrdinal("SchoolID");
            var schoolTypeOrdinal = reader.GetOrdinal("SchoolType");
            var tagsOrdinal = reader.GetOrdinal("Tags");
            var totalCountOrdinal = reader.GetOrdinal("TotalCount");
            var usernameOrdinal = reader.GetOrdinal("UserName");
            long totalCount = 0;

            var users = new List<LmsInvalidUserModel>();
            while (await reader.ReadAsync())
            {
                totalCount = await reader.GetFieldValueAsync<int>(totalCountOrdinal);
                // DistrictID maps to DistOrgId, FullName to Name and SchoolID to OrgId.
                users.Add(new LmsInvalidUserModel
                {
                    DistOrgId = await reader.GetFieldValueAsync<int>(districtOrgIdOrdinal),
                    Email = await reader.GetFieldValueAsync<string>(emailOrdinal),
                    GroupId = await reader.GetFieldValueAsync<int>(groupIdOrdinal),
                    Id = await reader.GetFieldValueAsync<string>(idOrdinal),
                    InvalidationReason = await reader.GetFieldValueAsync<string>(invalidationReasonsOrdinal),
                    Name = await reader.GetFieldValueAsync<string>(nameOrdinal),
                    OrgId = await reader.GetFieldValueAsync<string>(orgIdOrdinal),
                    RealmName = realm,
                    SchoolType = await reader.GetFieldValueAsync<int>(schoolTypeOrdinal),
                    Tags = await reader.GetFieldValueAsync<string>(tagsOrdinal),
                    Username = await reader.GetFieldValueAsync<string>(usernameOrdinal)
                });
            }

            return (users, totalCount);
        }
    }
}
