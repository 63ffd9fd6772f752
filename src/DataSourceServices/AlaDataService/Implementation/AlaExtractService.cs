/*
 * Copies eight ALA tables from Snowflake views into local sync-database tables, at most once per
 * successful UTC day, and records each attempt in an extraction history row. ExtractAlaUsersOrgs
 * loads today's history and stops if it is already complete. Otherwise it truncates all eight
 * target tables and runs one Create…Async step per table: each step builds a SELECT, reads it
 * through the data source manager, maps every row into an entity, then adds and saves the batch
 * before the next step starts. All steps share one ISyncContext, so a failure leaves the tables
 * saved by earlier steps in place. Whatever the outcome, the history row is added or updated with
 * the result and a final status is logged.
 */
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dalrobex.Components.DataSourceServices.AlaDataService.Interfaces;
using Dalrobex.Components.SyncDatabase.Contexts;
using Dalrobex.Components.SyncDatabase.Models;
using static Dalrobex.Components.DataSourceServices.Shared.Helpers.DataSourceHelper;

namespace Dalrobex.Components.DataSourceServices.AlaDataService.Implementation
{
    /// <summary>
    /// Holds no run state of its own beyond the three injected dependencies; everything a run needs
    /// to remember lives in the history entity and the shared context.
    /// </summary>
    public sealed class AlaExtractService : IAlaExtractService
    {
        /// <summary>
        /// Source of the readers for every Snowflake query; each step asks it for a reader over its
        /// own SELECT text.
        /// </summary>
        private readonly IAlaDataSourceManager _dataSourceManager;
        private readonly DatabaseLogger.ILogger _logger;
        /// <summary>
        /// One context is used for everything: history lookups, truncation, every batch insert and
        /// the row counts in the log lines. A SaveChanges in any step therefore commits whatever
        /// else is pending in it at that moment.
        /// </summary>
        private readonly ISyncContext _syncContext;

        public AlaExtractService(IAlaDataSourceManager dataSourceManager,
                                 DatabaseLogger.ILogger logger,
                                 ISyncContext syncContext)
        {
            _dataSourceManager = dataSourceManager;
            _logger = logger;
            _syncContext = syncContext;
        }

        /// <summary>
        /// Thin static wrapper over the reader extension imported from DataSourceHelper. It is used
        /// for every column mapped to a nullable or string property, while GetFieldValueAsync is
        /// kept for columns read as non-nullable values, which throw if the database returns NULL.
        /// </summary>
        private static Task<T> GetNullableFieldValueAsync<T>(DbDataReader reader, int ordinal) => reader.GetNullableFieldValueAsync<T>(ordinal);

        public async Task ExtractAlaUsersOrgs()
        {
            // The history is loaded before any table is touched, so a completed day exits without
            // truncating or reloading anything.
            var history = GetAlaExtractionHistory();
            if (history.IsExtractionComplete)
            {
                // Only a history whose IsExtractionComplete is true stops the run; a stored failed
                // attempt for today falls through and the whole load is repeated from truncation.
                _logger.Success($"Extract already completed today at {history.Date}. Exiting Process.");
                return;
            }
            
            // Stays false unless all eight steps return; anything thrown before the assignment
            // leaves it false for the history update and the final log.
            bool success = false;
            try
            {
                // Truncate all ALA extract data.
                TruncateTables();

                // Create all ALA external systems, external system settings, organizations, organization demographics, organization types, settings keys, user orgs, and users.
                await CreateAlaExternalSystemAsync();
                // Steps run one after another and each awaits its own reader and save, so an
                // exception in one skips all the steps after it.
                await CreateAlaExternalSystemSettingsAsync();
                await CreateAlaOrgDemographicsAsync();
                await CreateAlaOrgTypesAsync();
                await CreateOrganizationsAsync();
                await CreateSettingsKeysAsync();
                await CreateUserOrgsAsync();
                await CreateUsersAsync();
                success = true;
            }
            catch (Exception exception)
            {
                // The exception is logged with its stack trace and not rethrown, so callers see a
                // normal completion; the failure is reported only through the log and the history
                // row saved in the finally block.
                _logger.Error(exception.ToString());

                // Drop the rows a failed step left pending, so that only the history is saved below.
                _syncContext.DetachAll<object>();
                // DetachAll also drops the history entity, so it is attached again here for
                // MarkExtractCompleted to add or update.
                _syncContext.Attach(history);
            }
            finally
            {
                // Update Extraction History.
                MarkExtractCompleted(success, history);

                // Log Final Process Status
                LogFinalProcessStatus(success);
            }
        }

        private AlaDataExtractionHistory GetAlaExtractionHistory()
        {
            // Matches on the date part only, in UTC. A row stamped earlier the same UTC day
            // matches a run later that day, while a row from the day before does not, and a new
            // entity stamped with the current UTC time is built instead. The new entity is not
            // added to the context here, and its RetryCount is left at its default.
            var history = _syncContext.AlaDataExtractionHistory.FirstOrDefault(a => a.Date.Date >= DateTime.UtcNow.Date) ??
                          new AlaDataExtractionHistory { Date = DateTime.UtcNow, IsExtractionComplete = false };
            
            // The number logged is the stored RetryCount, so the first run of a day and the first
            // retry after it both report the same value until a failure has been recorded.
            _logger.Info($"Starting attempt #{history.RetryCount} for {history.Date.ToShortDateString()}.");
            return history;
        }

        /// <summary>
        /// Clears the eight target tables so that each step's insert holds only this run's rows.
        /// This is also why the counts logged after each insert match the rows loaded.
        /// </summary>
        private void TruncateTables()
        {
            // Truncate data from all ALA tables.
            _logger.Info("Truncating data from all ALA - Snowflake Tables...");
            _syncContext.Truncate<AlaExternalSystem>();
            _syncContext.Truncate<AlaExternalSystemSettings>();
            _syncContext.Truncate<AlaOrgDemograph>();
            _syncContext.Truncate<AlaOrgType>();
            _syncContext.Truncate<AlaOrganizations>();
            _syncContext.Truncate<AlaSettingsKey>();
            _syncContext.Truncate<AlaUserOrgs>();
            _syncContext.Truncate<AlaUsers>();
            // Saves once after all eight truncations, before any data is loaded, so anything they
            // staged in the context is committed first.
            _syncContext.SaveChanges();
            _logger.Info("Truncation of ALA - Snowflake data complete.");
        }
        
        private void MarkExtractCompleted(bool success, AlaDataExtractionHistory history)
        {
            // The lookup compares the full timestamp, not the day. When history came from the
            // database, it finds that same row and takes the update path. A history built fresh in
            // GetAlaExtractionHistory has a timestamp nothing was stored with yet, so it comes
            // back null and takes the add path.
            var historyEntry = _syncContext.AlaDataExtractionHistory.FirstOrDefault(a => a.Date == history.Date);
            // The outcome is set before the branch so that both the add and the update path store
            // it.
            history.IsExtractionComplete = success;
            
            if (historyEntry == null)
            {
                _syncContext.AlaDataExtractionHistory.Add(history);
            }
            else
            {
                // Retries are counted only when an already stored row fails again. Example: a day
                // that fails, fails again, then succeeds stores RetryCount at its default, then
                // one higher, and keeps that value when the third run marks it complete.
                if(!success)
                    history.RetryCount++;

                _syncContext.AlaDataExtractionHistory.Update(history);
            }
            
            // This is the only save on the failure path; after the catch block detached everything
            // else, only the history change is pending.
            _syncContext.SaveChanges();
        }

        private void LogFinalProcessStatus(bool success)
        {
            // Both messages use the current UTC time, not the history date, so they show when the
            // run ended.
            if (success)
            {
                _logger.Success($"ALA data extract process completed successfully at {DateTime.UtcNow}.");
            }
            else
            {
                _logger.Warning($"ALA data extract process failed to complete successfully at {DateTime.UtcNow}.");
            }
        }

        private async Task CreateAlaExternalSystemAsync()
        {
            // Fetch all ALA External Systems from Snowflake.
            _logger.Info("Fetching all ALA External Systems...");
            string commandText = CreateExternalSystemCommandText();
            // The using block disposes the reader after mapping, including when a read or the save
            // throws. The second argument is passed as null, as in every other step.
            using (var reader = await _dataSourceManager.TryGetReaderAsync(commandText, null))
            {
                await FetchAndAddExternalSystemsAsync(reader);
            }
            _logger.Info("Fetched all ALA External Systems.");
        }
        
        private static string CreateExternalSystemCommandText()
        {
            var builder = new StringBuilder();
            // The TRIM result is aliased back to NAME so that GetOrdinal("NAME") in the mapper
            // finds the column.
            builder.AppendLine("SELECT EXTERNALSYSTEMID, TRIM(\"NAME\") AS NAME ");
            builder.AppendLine("FROM ANALYTICS_PROD.DIM_MODEL.VW_LEGACY_ALA_ADMIN_DB1_TBL_EXTERNAL_SYSTEM;");

            return builder.ToString();
        }
        
        /// <summary>
        /// Column ordinals are resolved once, before the loop, so each row is read by index.
        /// GetOrdinal throws if the query no longer returns a column of that name.
        /// </summary>
        private async Task FetchAndAddExternalSystemsAsync(DbDataReader reader)
        {
            // Set ordinals.
            int externalSystemIdOrdinal = reader.GetOrdinal("EXTERNALSYSTEMID");
            int nameOrdinal = reader.GetOrdinal("NAME");

            // Build list of all external systems.
            var externalSystems = new List<AlaExternalSystem>();
            // All rows are collected in memory first, then inserted with a single AddRange and
            // SaveChanges, so this table is either saved in full or not at all.
            while (await reader.ReadAsync())
            {
                // The id is read as a 64-bit value and narrowed to short, so it is expected to fit
                // within -32768 to 32767.
                externalSystems.Add(new AlaExternalSystem
                {
                    ExternalSystemId = (short)await reader.GetFieldValueAsync<long>(externalSystemIdOrdinal),
                    Name = await GetNullableFieldValueAsync<string>(reader, nameOrdinal)
                });
            }

            // Insert all data.
            _syncContext.AlaExternalSystem.AddRange(externalSystems);
            _syncContext.SaveChanges();

            // Count() queries the table after the save; since the table was truncated at the start
            // of the run, it equals the number of rows just inserted.
            _logger.Info($"Successfully retrieved {_syncContext.AlaExternalSystem.Count()} ALA external systems from Snowflake.");
        }
        
        private async Task CreateAlaExternalSystemSettingsAsync()
        {
            // Fetch all ALA External System Settings from Snowflake.
            _logger.Info("Fetching all ALA External System Settings...");
            string commandText = CreateExternalSystemSettingsCommandText();
            using (var reader = await _dataSourceManager.TryGetReaderAsync(commandText, null))
            {
                await FetchAndAddExternalSystemSettingsAsync(reader);
            }
            _logger.Info("Fetched all ALA External System Settings.");
        }
        
        private static string CreateExternalSystemSettingsCommandText()
        {
            var builder = new StringBuilder();
            // This query has no WHERE clause, so settings for organizations excluded by the
            // organization query are still loaded.
            builder.AppendLine("SELECT SETTINGID, ORGANIZATIONID, SETTINGSKEYID, SETTINGSVALUE, EXTERNALSYSTEMID, INHERITED ");
            builder.AppendLine("FROM ANALYTICS_PROD.DIM_MODEL.VW_LEGACY_ALA_ADMIN_DB1_TBL_EXTERNAL_SYSTEM_SETTINGS;");

            return builder.ToString();
        }
        
        private async Task FetchAndAddExternalSystemSettingsAsync(DbDataReader reader)
        {
            // Set ordinals.
            int externalSystemIdOrdinal = reader.GetOrdinal("EXTERNALSYSTEMID");
            int inheritedOrdinal = reader.GetOrdinal("INHERITED");
            int organizationIdOrdinal = reader.GetOrdinal("ORGANIZATIONID");
            int settingsIdOrdinal = reader.GetOrdinal("SETTINGID");
            int settingsKeyIdOrdinal = reader.GetOrdinal("SETTINGSKEYID");
            int settingsKeyValueOrdinal = reader.GetOrdinal("SETTINGSVALUE");

            // Build list of all external system settings.
            var externalSystemSettings = new List<AlaExternalSystemSettings>();
            while (await reader.ReadAsync())
            {
                // ExternalSystemId is the only nullable id here: a NULL becomes a null long?, and
                // casting that to short? keeps it null. INHERITED, ORGANIZATIONID, SETTINGID and
                // SETTINGSKEYID are read as non-nullable and must never be NULL. SETTINGSKEYID is
                // narrowed to short like the other small ids.
                externalSystemSettings.Add(new AlaExternalSystemSettings
                {
                    ExternalSystemId = (short?)await GetNullableFieldValueAsync<long?>(reader, externalSystemIdOrdinal),
                    Inherited = await reader.GetFieldValueAsync<bool>(inheritedOrdinal),
                    OrgId = await reader.GetFieldValueAsync<long>(organizationIdOrdinal),
                    SettingsId = await reader.GetFieldValueAsync<long>(settingsIdOrdinal),
                    SettingsKeyId = (short)await reader.GetFieldValueAsync<long>(settingsKeyIdOrdinal),
                    SettingsValue = await GetNullableFieldValueAsync<string>(reader, settingsKeyValueOrdinal)
                });
            }

            // Insert all data.
            _syncContext.AlaExternalSystemSettings.AddRange(externalSystemSettings);
            _syncContext.SaveChanges();

            _logger.Info($"Successfully retrieved {_syncContext.AlaExternalSystemSettings.Count()} ALA external system settings from Snowflake.");
        }

        private async Task CreateOrganizationsAsync()
        {
            // Fetch all ALA Organizations from Snowflake.
            _logger.Info("Fetching all ALA Organizations...");
            string commandText = CreateOrgCommandText();
            using (var reader = await _dataSourceManager.TryGetReaderAsync(commandText, null))
            {
                await FetchAndAddOrgsAsync(reader);
            }
            _logger.Info("Fetched all ALA Organizations.");
        }

        private static string CreateOrgCommandText()
        {
            var builder = new StringBuilder();
            // ORGANIZATIONTITLE is trimmed and aliased to its own name, so both the mapper's
            // ordinal and the WHERE filters refer to that column name.
            builder.AppendLine("SELECT ORGANIZATIONID, TRIM(ORGANIZATIONTITLE) AS ORGANIZATIONTITLE, PARENTORGANIZATIONID, ROOTORGANIZATIONID, ORGANIZATIONTYPEID, SOURCEEXTERNALID, ");
            builder.AppendLine("CUSTOMERID, LMSDISPLAYNAME, ISACTIVE, CREATEDATE, UPDATEDATE, CATEGORY, TYPE, EXTERNALINSTITUTIONID");
            builder.AppendLine("FROM ANALYTICS_PROD.DIM_MODEL.VW_LEGACY_ALA_ADMIN_DB1_TBL_ORGANIZATION");
            // Each NOT LIKE with surrounding % drops titles that contain the word anywhere; a
            // title such as "North Demo School" is excluded. Matching follows the database's LIKE
            // case rules. A NULL title makes NOT LIKE unknown, so those rows are dropped too.
            builder.AppendLine("WHERE ORGANIZATIONTITLE NOT LIKE '%Demo%'");
            builder.AppendLine("AND ORGANIZATIONTITLE NOT LIKE '%Archive%'");
            builder.AppendLine("AND ORGANIZATIONTITLE NOT LIKE '%delete%'");
            builder.AppendLine("AND ORGANIZATIONTITLE NOT LIKE '%disable%'");
            builder.AppendLine("AND ORGANIZATIONTITLE NOT LIKE '%Internal%'");
            builder.AppendLine("AND ORGANIZATIONTITLE NOT LIKE '%test%'");
            builder.AppendLine("AND ORGANIZATIONTITLE NOT LIKE '%Training%'");
            // Unlike the other title patterns, this one matches only at the start: "ZZ Old
            // District" is excluded, "Lazzaro School" is kept.
            builder.AppendLine("AND ORGANIZATIONTITLE NOT LIKE 'ZZ%'");
            // Rows are kept only if TYPE is present and not exactly 'Internal'.
            builder.AppendLine("AND TYPE IS NOT NULL");
            builder.AppendLine("AND TYPE != 'Internal'");
            // Because only active organizations pass this filter, the IsActive values mapped below
            // are always true.
            builder.AppendLine("AND ISACTIVE = TRUE");
            
            return builder.ToString();
        }

        private async Task FetchAndAddOrgsAsync(DbDataReader reader)
        {
            // Set ordinals.
            int categoryOrdinal = reader.GetOrdinal("CATEGORY");
            int createDateOrdinal = reader.GetOrdinal("CREATEDATE");
            int customerIdOrdinal = reader.GetOrdinal("CUSTOMERID");
            int externalInstitutionIdOrdinal = reader.GetOrdinal("EXTERNALINSTITUTIONID");
            int isActiveOrdinal = reader.GetOrdinal("ISACTIVE");
            int lmsDisplayNameOrdinal = reader.GetOrdinal("LMSDISPLAYNAME");
            int orgIdOrdinal = reader.GetOrdinal("ORGANIZATIONID");
            int orgTitleOrdinal = reader.GetOrdinal("ORGANIZATIONTITLE");
            int orgTypeIdOrdinal = reader.GetOrdinal("ORGANIZATIONTYPEID");
            int parentOrgIdOrdinal = reader.GetOrdinal("PARENTORGANIZATIONID");
            int rootOrgIdOrdinal = reader.GetOrdinal("ROOTORGANIZATIONID");
            int sourceExternalIdOrdinal = reader.GetOrdinal("SOURCEEXTERNALID");
            int typeOrdinal = reader.GetOrdinal("TYPE");
            int updateDateOrdinal = reader.GetOrdinal("UPDATEDATE");
            
            // Build list of all orgs.
            var orgs = new List<AlaOrganizations>();
            while (await reader.ReadAsync())
            {
                // Only ORGANIZATIONID and ISACTIVE are read as non-nullable. The date columns are
                // stored as strings, as they are in every other table loaded here.
                orgs.Add(new AlaOrganizations
                {
                    Category = await GetNullableFieldValueAsync<string>(reader, categoryOrdinal),
                    CreatedDate = await GetNullableFieldValueAsync<string>(reader, createDateOrdinal),
                    CustomerId = await GetNullableFieldValueAsync<string>(reader, customerIdOrdinal),
                    ExternalInstitutionId = await GetNullableFieldValueAsync<string>(reader, externalInstitutionIdOrdinal),
                    IsActive = await reader.GetFieldValueAsync<bool>(isActiveOrdinal),
                    LmsDisplayName = await GetNullableFieldValueAsync<string>(reader, lmsDisplayNameOrdinal),
                    OrgId = await reader.GetFieldValueAsync<long>(orgIdOrdinal),
                    OrgTitle = await GetNullableFieldValueAsync<string>(reader, orgTitleOrdinal),
                    OrgTypeId = await GetNullableFieldValueAsync<long?>(reader, orgTypeIdOrdinal),
                    ParentOrgId = await GetNullableFieldValueAsync<long?>(reader, parentOrgIdOrdinal),
                    RootOrgId = await GetNullableFieldValueAsync<long?>(reader, rootOrgIdOrdinal),
                    SourceExternalId = await GetNullableFieldValueAsync<string>(reader, sourceExternalIdOrdinal),
                    Type = await GetNullableFieldValueAsync<string>(reader, typeOrdinal),
                    UpdatedDate = await GetNullableFieldValueAsync<string>(reader, updateDateOrdinal)
                });
            }
            
            // Insert all data.
            _syncContext.AlaOrganizations.AddRange(orgs);
            _syncContext.SaveChanges();

            _logger.Info($"Successfully retrieved {_syncContext.AlaOrganizations.Count()} ALA organizations from Snowflake.");
        }
        
        private async Task CreateAlaOrgDemographicsAsync()
        {
            // Fetch all ALA Organization Demographics from Snowflake.
            _logger.Info("Fetching all ALA Organization Demographics...");
            string commandText = CreateOrgDemographicsCommandText();
            using (var reader = await _dataSourceManager.TryGetReaderAsync(commandText, null))
            {
                await FetchAndAddOrgDemographicsAsync(reader);
            }
            _logger.Info("Fetched all ALA Organization Demographics.");
        }
        
        private static string CreateOrgDemographicsCommandText()
        {
            var builder = new StringBuilder();
            // Every free-text column except STATE and TERRITORY is trimmed in SQL and aliased back
            // to its own name, which is the name the mapper passes to GetOrdinal.
            builder.AppendLine("SELECT ORGANIZATIONDEMOGRAPHID, ORGANIZATIONID, TRIM(ADDRESS) AS ADDRESS, TRIM(CITY) AS CITY, ");
            builder.AppendLine("TRIM(DISTRICT) AS DISTRICT, TRIM(ALTNAME) AS ALTNAME, TRIM(ACCOUNTMANAGER) AS ACCOUNTMANAGER, ");
            builder.AppendLine("ISACTIVEUSER, TRIM(PROFESSIONALDEVELOPMENTSPECIALIST) AS PROFESSIONALDEVELOPMENTSPECIALIST, ");
            builder.AppendLine("TRIM(EXTERNALSALESREP) AS EXTERNALSALESREP, TRIM(INSIDEOUTSIDESALES) AS INSIDEOUTSIDESALES, STATE, TERRITORY, ");
            builder.AppendLine("TRIM(INSIDESALESREP) AS INSIDESALESREP, CREATEDATE, UPDATEDATE, TRIM(STRATEGICPROJECTMANAGER) AS STRATEGICPROJECTMANAGER ");
            builder.AppendLine("FROM ANALYTICS_PROD.DIM_MODEL.VW_LEGACY_ALA_ADMIN_DB1_TBL_ORGANIZATION_DEMOGRAPH");
            // Rows with no ALTNAME are kept explicitly; without this branch, NOT LIKE on a NULL
            // would be unknown and would drop them.
            builder.AppendLine("WHERE ALTNAME IS NULL");
            builder.AppendLine("OR (ALTNAME NOT LIKE '%Demo%'");
            builder.AppendLine("AND ALTNAME NOT LIKE '%Archive%'");
            builder.AppendLine("AND ALTNAME NOT LIKE '%delete%'");
            builder.AppendLine("AND ALTNAME NOT LIKE '%disable%'");
            builder.AppendLine("AND ALTNAME NOT LIKE '%Internal%'");
            builder.AppendLine("AND ALTNAME NOT LIKE '%test%'");
            builder.AppendLine("AND ALTNAME NOT LIKE '%Training%'");
            // The closing parenthesis ends the AND chain opened after OR, so a row passes if
            // ALTNAME is NULL or it avoids every pattern. This filter does not depend on the
            // organization filter, so demographics of excluded organizations can still be loaded.
            builder.AppendLine("AND ALTNAME NOT LIKE 'ZZ%')");

            return builder.ToString();
        }
        
        private async Task FetchAndAddOrgDemographicsAsync(DbDataReader reader)
        {
            // Set ordinals.
            int accountManagerOrdinal = reader.GetOrdinal("ACCOUNTMANAGER");
            int addressOrdinal = reader.GetOrdinal("ADDRESS");
            int altNameOrdinal = reader.GetOrdinal("ALTNAME");
            int cityOrdinal = reader.GetOrdinal("CITY");
            int createdDateOrdinal = reader.GetOrdinal("CREATEDATE");
            int districtOrdinal = reader.GetOrdinal("DISTRICT");
            int externalSalesRepOrdinal = reader.GetOrdinal("EXTERNALSALESREP");
            int insideOutsideSalesOrdinal = reader.GetOrdinal("INSIDEOUTSIDESALES");
            int insideSaleRepOrdinal = reader.GetOrdinal("INSIDESALESREP");
            int isActiveUserOrdinal = reader.GetOrdinal("ISACTIVEUSER");
            int orgDemographIdOrdinal = reader.GetOrdinal("ORGANIZATIONDEMOGRAPHID");
            int orgIdOrdinal = reader.GetOrdinal("ORGANIZATIONID");
            int pdSpecialistOrdinal = reader.GetOrdinal("PROFESSIONALDEVELOPMENTSPECIALIST");
            int stateOrdinal = reader.GetOrdinal("STATE");
            int strategicAccountManagerOrdinal = reader.GetOrdinal("STRATEGICPROJECTMANAGER");
            int territoryOrdinal = reader.GetOrdinal("TERRITORY");
            int updatedDateOrdinal = reader.GetOrdinal("UPDATEDATE");
            
            // Build list of all org demographics.
            var alaOrgDemographics = new List<AlaOrgDemograph>();
            while (await reader.ReadAsync())
            {
                // IsActiveUser is the only boolean here read as nullable. ORGANIZATIONDEMOGRAPHID
                // and ORGANIZATIONID must be non-NULL. The STRATEGICPROJECTMANAGER column is
                // stored in the StrategicAccountManager property.
                alaOrgDemographics.Add(new AlaOrgDemograph
                {
                    AccountManager = await GetNullableFieldValueAsync<string>(reader, accountManagerOrdinal),
                    Address = await GetNullableFieldValueAsync<string>(reader, addressOrdinal),
                    AltName = await GetNullableFieldValueAsync<string>(reader, altNameOrdinal),
                    City = await GetNullableFieldValueAsync<string>(reader, cityOrdinal),
                    CreatedDate = await GetNullableFieldValueAsync<string>(reader, createdDateOrdinal),
                    District = await GetNullableFieldValueAsync<string>(reader, districtOrdinal),
                    ExternalSalesRep = await GetNullableFieldValueAsync<string>(reader, externalSalesRepOrdinal),
                    InsideOutsideSales = await GetNullableFieldValueAsync<string>(reader, insideOutsideSalesOrdinal),
                    InsideSaleRep = await GetNullableFieldValueAsync<string>(reader, insideSaleRepOrdinal),
                    IsActiveUser = await GetNullableFieldValueAsync<bool?>(reader, isActiveUserOrdinal),
                    OrgDemographId = await reader.GetFieldValueAsync<long>(orgDemographIdOrdinal),
                    OrgId = await reader.GetFieldValueAsync<long>(orgIdOrdinal),
                    PdSpecialist = await GetNullableFieldValueAsync<string>(reader, pdSpecialistOrdinal),
                    State = await GetNullableFieldValueAsync<string>(reader, stateOrdinal),
                    StrategicAccountManager = await GetNullableFieldValueAsync<string>(reader, strategicAccountManagerOrdinal),
                    Territory = await GetNullableFieldValueAsync<string>(reader, territoryOrdinal),
                    UpdatedDate = await GetNullableFieldValueAsync<string>(reader, updatedDateOrdinal)
                });
            }
            
            // Insert all data.
            _syncContext.AlaOrgDemograph.AddRange(alaOrgDemographics);
            _syncContext.SaveChanges();

            _logger.Info($"Successfully retrieved {_syncContext.AlaOrgDemograph.Count()} ALA organization demographics from Snowflake.");
        }
        
        private async Task CreateAlaOrgTypesAsync()
        {
            // Fetch all ALA Organization Types from Snowflake.
            _logger.Info("Fetching all ALA Organization Types...");
            string commandText = CreateOrgTypesCommandText();
            using (var reader = await _dataSourceManager.TryGetReaderAsync(commandText, null))
            {
                await FetchAndAddOrgTypesAsync(reader);
            }
            _logger.Info("Fetched all ALA Organization Types.");
        }
        
        private static string CreateOrgTypesCommandText()
        {
            var builder = new StringBuilder();
            // No filter is applied; all organization types are loaded.
            builder.AppendLine("SELECT ORGANIZATIONTYPEID, ORGANIZATIONTYPENAME, CREATEDATE ");
            builder.AppendLine("FROM ANALYTICS_PROD.DIM_MODEL.VW_LEGACY_ALA_ADMIN_DB1_TBL_ORGANIZATION_TYPE;");

            return builder.ToString();
        }
        
        private async Task FetchAndAddOrgTypesAsync(DbDataReader reader)
        {
            // Set ordinals.
            int createdDateOrdinal = reader.GetOrdinal("CREATEDATE");
            int orgTypeIdOrdinal = reader.GetOrdinal("ORGANIZATIONTYPEID");
            int orgTypeNameOrdinal = reader.GetOrdinal("ORGANIZATIONTYPENAME");

            // Build list of all org types.
            var alaOrgTypes = new List<AlaOrgType>();
            while (await reader.ReadAsync())
            {
                // ORGANIZATIONTYPEID is narrowed from a 64-bit read to short, so it is expected to
                // fit that range; the AlaOrganizations rows keep their type id as a nullable long.
                alaOrgTypes.Add(new AlaOrgType
                {
                    CreatedDate = await GetNullableFieldValueAsync<string>(reader, createdDateOrdinal),
                    OrgTypeId = (short)await reader.GetFieldValueAsync<long>(orgTypeIdOrdinal),
                    OrgTypeName = await GetNullableFieldValueAsync<string>(reader, orgTypeNameOrdinal)
                });
            }

            // Insert all data.
            _syncContext.AlaOrgType.AddRange(alaOrgTypes);
            _syncContext.SaveChanges();

            _logger.Info($"Successfully retrieved {_syncContext.AlaOrgType.Count()} ALA organization types from Snowflake.");
        }

        private async Task CreateSettingsKeysAsync()
        {
            // Fetch all ALA Settings Keys from Snowflake.
            _logger.Info("Fetching all ALA Settings Keys...");
            string commandText = CreateSettingsKeysCommandText();
            using (var reader = await _dataSourceManager.TryGetReaderAsync(commandText, null))
            {
                await FetchAndAddSettingsKeysAsync(reader);
            }
            _logger.Info("Fetched all ALA Settings Keys.");
        }

        private static string CreateSettingsKeysCommandText()
        {
            var builder = new StringBuilder();
            // No filter is applied; every settings key is loaded.
            builder.AppendLine("SELECT SETTINGSKEYID, KEYNAME ");
            builder.AppendLine("FROM ANALYTICS_PROD.DIM_MODEL.VW_LEGACY_ALA_ADMIN_DB1_TBL_SETTINGS_KEY;");

            return builder.ToString();
        }
        
        private async Task FetchAndAddSettingsKeysAsync(DbDataReader reader)
        {
            // Set ordinals.
            int keyNameOrdinal = reader.GetOrdinal("KEYNAME");
            int settingsKeyIdOrdinal = reader.GetOrdinal("SETTINGSKEYID");

            // Build list of all settings keys.
            var settingsKeys = new List<AlaSettingsKey>();
            while (await reader.ReadAsync())
            {
                // The SETTINGSKEYID column is stored in the SettingsId property and narrowed to
                // short, which matches the short SettingsKeyId stored on external system settings.
                settingsKeys.Add(new AlaSettingsKey
                {
                    KeyName = await GetNullableFieldValueAsync<string>(reader, keyNameOrdinal),
                    SettingsId = (short)await reader.GetFieldValueAsync<long>(settingsKeyIdOrdinal)
                });
            }

            // Insert all data.
            _syncContext.AlaSettingsKey.AddRange(settingsKeys);
            _syncContext.SaveChanges();

            _logger.Info($"Successfully retrieved {_syncContext.AlaSettingsKey.Count()} ALA settings keys from Snowflake.");
        }
        
        private async Task CreateUserOrgsAsync()
        {
            // Fetch all ALA User Orgs from Snowflake.
            _logger.Info("Fetching all ALA User Orgs...");
            string commandText = CreateUserOrgsCommandText();
            using (var reader = await _dataSourceManager.TryGetReaderAsync(commandText, null))
            {
                await FetchAndAddUserOrgsAsync(reader);
            }
            _logger.Info("Fetched all ALA User Orgs.");
        }
        
        private static string CreateUserOrgsCommandText()
        {
            var builder = new StringBuilder();
            // The user-organization view spells its creation column CREATEDDATE but its update
            // column UPDATEDATE; the mapper's GetOrdinal calls use these same spellings.
            builder.AppendLine("SELECT USERORGANIZATIONID, ORGANIZATIONID, USERID, ROLEID, ISENABLED, ISDELETED, CREATEDDATE, UPDATEDATE ");
            builder.AppendLine("FROM ANALYTICS_PROD.DIM_MODEL.VW_LEGACY_ALA_USER_DB1_USER_ORGANIZATIONS");
            // Only rows with these three role ids are loaded; links with any other role never
            // reach the local table.
            builder.AppendLine("WHERE ROLEID IN (3, 4, 5)");

            return builder.ToString();
        }
        
        private async Task FetchAndAddUserOrgsAsync(DbDataReader reader)
        {
            // Set ordinals.
            int createdDateOrdinal = reader.GetOrdinal("CREATEDDATE");
            int isDeletedOrdinal = reader.GetOrdinal("ISDELETED");
            int isEnabledOrdinal = reader.GetOrdinal("ISENABLED");
            int organizationIdOrdinal = reader.GetOrdinal("ORGANIZATIONID");
            int roleIdOrdinal = reader.GetOrdinal("ROLEID");
            int updatedDateOrdinal = reader.GetOrdinal("UPDATEDATE");
            int userIdOrdinal = reader.GetOrdinal("USERID");
            int userOrganizationIdOrdinal = reader.GetOrdinal("USERORGANIZATIONID");

            // Build list of all users and roles by organization.
            var users = new List<AlaUserOrgs>();
            while (await reader.ReadAsync())
            {
                // All id and flag columns are read as non-nullable, so a NULL in any of them
                // throws and fails the run. Only the two date columns may be NULL.
                users.Add(new AlaUserOrgs
                {
                    CreatedDate = await GetNullableFieldValueAsync<string>(reader, createdDateOrdinal),
                    IsDeleted = await reader.GetFieldValueAsync<bool>(isDeletedOrdinal),
                    IsEnabled = await reader.GetFieldValueAsync<bool>(isEnabledOrdinal),
                    OrgId = await reader.GetFieldValueAsync<long>(organizationIdOrdinal),
                    RoleId = await reader.GetFieldValueAsync<long>(roleIdOrdinal),
                    UpdatedDate = await GetNullableFieldValueAsync<string>(reader, updatedDateOrdinal),
                    UserId = await reader.GetFieldValueAsync<long>(userIdOrdinal),
                    UserOrgId = await reader.GetFieldValueAsync<long>(userOrganizationIdOrdinal)
                });
            }

            // Insert all data.
            _syncContext.AlaUserOrgs.AddRange(users);
            _syncContext.SaveChanges();

            _logger.Info($"Successfully retrieved {_syncContext.AlaUserOrgs.Count()} ALA user/organization references from Snowflake.");
        }
        
        private async Task CreateUsersAsync()
        {
            // Fetch all ALA Users from Snowflake.
            _logger.Info("Fetching all ALA Users...");
            string commandText = CreateUsersCommandText();
            using (var reader = await _dataSourceManager.TryGetReaderAsync(commandText, null))
            {
                await FetchAndAddUsersAsync(reader);
            }
            _logger.Info("Fetched all ALA Users.");
        }
        
        private static string CreateUsersCommandText()
        {
            var builder = new StringBuilder();
            // Name and email columns are trimmed and aliased back to their own names, so the
            // filters below test the trimmed values.
            builder.AppendLine("SELECT USERID, TRIM(LOGINNAME) AS LOGINNAME, TRIM(FIRSTNAME) AS FIRSTNAME, TRIM(LASTNAME) AS LASTNAME, ");
            builder.AppendLine("TRIM(EMAIL) AS EMAIL, FIRSTLOGINDATE, ");
            builder.AppendLine("LASTLOGINDATE, CREATEDDATE, UPDATEDATE, GRADELEVELID, NWEAID, EXTERNALID, RENAISSANCEID ");
            builder.AppendLine("FROM ANALYTICS_PROD.DIM_MODEL.VW_LEGACY_ALA_USER_DB1_USERS");
            builder.AppendLine("WHERE EMAIL NOT LIKE '%@test.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@demo.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@email.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@fakeemail.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@mail.com'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@no.com'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@nobody.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@noemail.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@nomail.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@notreal.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@password.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@sample.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@unknown.%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@vendor-one.example'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@vendor-two.example'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@vendor-three.example'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@vendor-four.example'");
            builder.AppendLine("AND EMAIL NOT LIKE '%@unknown%'");
            // These two patterns match anywhere in the address, not only after the @.
            builder.AppendLine("AND EMAIL NOT LIKE '%teacher.com%'");
            builder.AppendLine("AND EMAIL NOT LIKE '%edgetest%'");
            // The name filters also drop any user whose first or last name is NULL, because NOT
            // LIKE on NULL is unknown.
            builder.AppendLine("AND FIRSTNAME NOT LIKE '%Test%'");
            builder.AppendLine("AND FIRSTNAME NOT LIKE '%demo%'");
            builder.AppendLine("AND LASTNAME NOT LIKE '%Test%'");
            builder.AppendLine("AND LASTNAME NOT LIKE '%demo%'");
            // In LIKE an underscore matches any single character, so this pattern also excludes
            // names such as "doXnotXuse" or "do not use".
            builder.AppendLine("AND FIRSTNAME NOT LIKE '%do_not_use%'");
            builder.AppendLine("AND LASTNAME NOT LIKE '%do_not_use%'");
            
            return builder.ToString();
        }

        private async Task FetchAndAddUsersAsync(DbDataReader reader)
        {
            // Set ordinals.
            int createdDateOrdinal = reader.GetOrdinal("CREATEDDATE");
            int emailOrdinal = reader.GetOrdinal("EMAIL");
            int externalIdOrdinal = reader.GetOrdinal("EXTERNALID");
            int firstLoginOrdinal = reader.GetOrdinal("FIRSTLOGINDATE");
            int firstNameOrdinal = reader.GetOrdinal("FIRSTNAME");
            int gradeLevelOrdinal = reader.GetOrdinal("GRADELEVELID");
            int lastLoginOrdinal = reader.GetOrdinal("LASTLOGINDATE");
            int lastNameOrdinal = reader.GetOrdinal("LASTNAME");
            int loginNameOrdinal = reader.GetOrdinal("LOGINNAME");
            int nweaIdOrdinal = reader.GetOrdinal("NWEAID");
            int renaissanceIdOrdinal = reader.GetOrdinal("RENAISSANCEID");
            int updatedDateOrdinal = reader.GetOrdinal("UPDATEDATE");
            int userIdOrdinal = reader.GetOrdinal("USERID");
            
            // Build list of all users.
            var users = new List<AlaUsers>();
            // Each user row is mapped once and kept in memory until the loop ends; the batch is
            // then saved in a single step.
            while (await reader.ReadAsync())
            {
                // USERID is the only column read as non-nullable; GRADELEVELID is a nullable long,
                // and all login and date values are kept as strings.
                users.Add(new AlaUsers
                {
                    CreatedDate = await GetNullableFieldValueAsync<string>(reader, createdDateOrdinal),
                    Email = await GetNullableFieldValueAsync<string>(reader, emailOrdinal),
                    ExternalId = await GetNullableFieldValueAsync<string>(reader, externalIdOrdinal),
                    FirstLogin = await GetNullableFieldValueAsync<string>(reader, firstLoginOrdinal),
                    FirstName = await GetNullableFieldValueAsync<string>(reader, firstNameOrdinal),
                    GradeLevel = await GetNullableFieldValueAsync<long?>(reader, gradeLevelOrdinal),
                    LastLogin = await GetNullableFieldValueAsync<string>(reader, lastLoginOrdinal),
                    LastName = await GetNullableFieldValueAsync<string>(reader, lastNameOrdinal),
                    LoginName = await GetNullableFieldValueAsync<string>(reader, loginNameOrdinal),
                    NweaId = await GetNullableFieldValueAsync<string>(reader, nweaIdOrdinal),
                    RenaissanceId = await GetNullableFieldValueAsync<string>(reader, renaissanceIdOrdinal),
                    UpdatedDate = await GetNullableFieldValueAsync<string>(reader, updatedDateOrdinal),
                    UserId = await reader.GetFieldValueAsync<long>(userIdOrdinal)
                });
            }
            
            // Insert all data.
            _syncContext.AlaUsers.AddRange(users);
            _syncContext.SaveChanges();

            // This is the last step of a run; after it returns, the caller sets success and the
            // finally block marks the history complete.
            _logger.Info($"Successfully retrieved {_syncContext.AlaUsers.Count()} ALA users from Snowflake.");
        }
    }
}
