/*
 * Finds organizations that break at least one data-quality rule and returns one page of them with
 * the total match count. It follows the same build, run and map path as the user check in the
 * other part of this partial class. GetAlaInvalidOrgsCommandText unions six rule branches, each
 * started by AppendAlaInvalidOrgsBaseQuery with its own reason sentence. FetchAlaInvalidOrgsAsync
 * turns the rows into AlaInvalidOrgModel objects. The injected data source manager is the only
 * state, shared by both checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using Dalrobex.Components.DataSourceServices.AlaDataService.Interfaces;
using Dalrobex.Components.DataSourceServices.AlaDataService.Models;
using Dalrobex.Components.DataSourceServices.Shared.Helpers;
using Dalrobex.Components.DataSourceServices.Shared.Models;

namespace Dalrobex.Components.DataSourceServices.AlaDataService.Implementation
{
    public sealed partial class AlaInvalidOrgUserService : IAlaInvalidOrgUserService
    {
        /// <summary>
        /// Set once in the constructor and used by both the organization query and the user query
        /// to obtain a reader.
        /// </summary>
        private readonly IAlaDataSourceManager _alaDataSourceManager;

        public AlaInvalidOrgUserService(IAlaDataSourceManager alaDataSourceManager)
        {
            _alaDataSourceManager = alaDataSourceManager;
        }

        /// <summary>
        /// The command text references :searchText, :limit and :offset, so parameters must supply
        /// values for those names. The reader is disposed after all rows are mapped.
        /// </summary>
        public async Task<AlaInvalidOrgsResultModel> GetFilteredAlaInvalidOrgsPagedAsync(QueryParameters parameters)
        {
            var commandText = GetAlaInvalidOrgsCommandText();

            using (var reader = await _alaDataSourceManager.TryGetReaderAsync(commandText, parameters))
            {
                return await FetchAlaInvalidOrgsAsync(reader);
            }
        }

        /// <summary>
        /// Builds one SELECT that unions six branches inside a derived table: orphaned parent,
        /// missing demographics, placeholder name, inactive, internal category, and missing or
        /// internal type. It then searches, groups by ORGANIZATIONID, sorts and pages the merged
        /// rows.
        /// </summary>
        private static string GetAlaInvalidOrgsCommandText()
        {
            var sb = new StringBuilder();

            // MAX keeps the single value the branches share for an organization, and LISTAGG joins
            // the differing reasons with spaces. COUNT(*) OVER () counts grouped organizations
            // before LIMIT, so every row holds the total across all pages.
            sb.AppendLine("SELECT ORGANIZATIONID,");
            sb.AppendLine("MAX(ORGANIZATIONTITLE) AS ORGANIZATIONTITLE,");
            sb.AppendLine("MAX(PARENTORGANIZATIONID) AS PARENTORGANIZATIONID,");
            sb.AppendLine("MAX(ROOTORGANIZATIONID) AS ROOTORGANIZATIONID,");
            sb.AppendLine("MAX(ORGANIZATIONTYPEID) AS ORGANIZATIONTYPEID,");
            sb.AppendLine("MAX(SOURCEEXTERNALID) AS SOURCEEXTERNALID,");
            sb.AppendLine("MAX(CUSTOMERID) AS CUSTOMERID,");
            sb.AppendLine("MAX(LMSDISPLAYNAME) AS LMSDISPLAYNAME,");
            sb.AppendLine("MAX(ISACTIVE) AS ISACTIVE,");
            sb.AppendLine("MAX(CREATEDATE) AS CREATEDATE,");
            sb.AppendLine("MAX(UPDATEDATE) AS UPDATEDATE,");
            sb.AppendLine("MAX(CATEGORY) AS CATEGORY,");
            sb.AppendLine("MAX(TYPE) AS TYPE,");
            sb.AppendLine("MAX(EXTERNALINSTITUTIONID) AS EXTERNALINSTITUTIONID,");
            sb.AppendLine("LISTAGG(INVALIDATIONREASON, ' ') AS INVALIDATIONREASON,");
            sb.AppendLine("COUNT(*) OVER () AS TOTALCOUNT");
            sb.AppendLine("FROM (");

            // Rule 1: a parent ID is set, but no organization in the view has that ID.
            // Organizations without a parent are not checked here.
            AppendAlaInvalidOrgsBaseQuery(sb, "This child organization does not have a parent organization.");
            sb.AppendLine("WHERE O.PARENTORGANIZATIONID IS NOT NULL");
            sb.AppendLine("AND O.PARENTORGANIZATIONID NOT IN (SELECT P.ORGANIZATIONID");
            sb.AppendLine("FROM TALBERIA_PROD.LORVONO_DIM_MODEL.VW_GALLETEC_ALA_ADMIN_DB1_TBL_ORGANIZATION P)");

            sb.AppendLine("UNION");
            // Rule 2: the LEFT OUTER JOIN with the IS NULL test keeps organizations that have no
            // demographic row.
            AppendAlaInvalidOrgsBaseQuery(sb, "This organization does not have demograph data.");
            sb.AppendLine("LEFT OUTER JOIN TALBERIA_PROD.LORVONO_DIM_MODEL.VW_GALLETEC_ALA_ADMIN_DB1_TBL_ORGANIZATION_DEMOGRAPH D");
            sb.AppendLine("ON O.ORGANIZATIONID = D.ORGANIZATIONID");
            sb.AppendLine("WHERE D.ORGANIZATIONID IS NULL");

            sb.AppendLine("UNION");
            // Rule 3 uses an INNER JOIN, so organizations lacking demographics are caught only by
            // rule 2. COALESCE takes the first non-null of title, alternate name and district.
            // Title 'A' has length 1 and is flagged; a null title with ALTNAME 'North' gives 5 and
            // is not. If all three are null, LEN yields null and this test flags nothing.
            AppendAlaInvalidOrgsBaseQuery(sb, "This organization does not have a valid name.");
            sb.AppendLine("INNER JOIN TALBERIA_PROD.LORVONO_DIM_MODEL.VW_GALLETEC_ALA_ADMIN_DB1_TBL_ORGANIZATION_DEMOGRAPH D");
            sb.AppendLine("ON O.ORGANIZATIONID = D.ORGANIZATIONID");
            sb.AppendLine("WHERE LEN(COALESCE(O.ORGANIZATIONTITLE, D.ALTNAME, D.DISTRICT)) < 2");
            // Each keyword test searches the five name fields run together. NVL turns nulls into
            // empty strings, so one null field does not make the whole string null.
            sb.AppendLine("OR NVL(O.ORGANIZATIONTITLE, '') || NVL(O.LMSDISPLAYNAME, '') || NVL(D.ALTNAME, '') || NVL(D.DISTRICT, '') || NVL(D.STATE, '') LIKE '%Demo%'");
            sb.AppendLine("OR NVL(O.ORGANIZATIONTITLE, '') || NVL(O.LMSDISPLAYNAME, '') || NVL(D.ALTNAME, '') || NVL(D.DISTRICT, '') || NVL(D.STATE, '') LIKE '%Archive%'");
            sb.AppendLine("OR NVL(O.ORGANIZATIONTITLE, '') || NVL(O.LMSDISPLAYNAME, '') || NVL(D.ALTNAME, '') || NVL(D.DISTRICT, '') || NVL(D.STATE, '') LIKE '%delete%'");
            sb.AppendLine("OR NVL(O.ORGANIZATIONTITLE, '') || NVL(O.LMSDISPLAYNAME, '') || NVL(D.ALTNAME, '') || NVL(D.DISTRICT, '') || NVL(D.STATE, '') LIKE '%disable%'");
            sb.AppendLine("OR NVL(O.ORGANIZATIONTITLE, '') || NVL(O.LMSDISPLAYNAME, '') || NVL(D.ALTNAME, '') || NVL(D.DISTRICT, '') || NVL(D.STATE, '') LIKE '%Internal%'");
            sb.AppendLine("OR NVL(O.ORGANIZATIONTITLE, '') || NVL(O.LMSDISPLAYNAME, '') || NVL(D.ALTNAME, '') || NVL(D.DISTRICT, '') || NVL(D.STATE, '') LIKE '%test%'");
            sb.AppendLine("OR NVL(O.ORGANIZATIONTITLE, '') || NVL(O.LMSDISPLAYNAME, '') || NVL(D.ALTNAME, '') || NVL(D.DISTRICT, '') || NVL(D.STATE, '') LIKE '%Training%'");
            sb.AppendLine("OR NVL(O.ORGANIZATIONTITLE, '') || NVL(O.LMSDISPLAYNAME, '') || NVL(D.ALTNAME, '') || NVL(D.DISTRICT, '') || NVL(D.STATE, '') LIKE '%playground%'");
            // The ZZ tests check each field separately and only at its start: 'ZZ Old Campus' is
            // flagged, but 'Campus ZZ' is not.
            sb.AppendLine("OR O.ORGANIZATIONTITLE LIKE 'ZZ%'");
            sb.AppendLine("OR O.LMSDISPLAYNAME LIKE 'ZZ%'");
            sb.AppendLine("OR D.ALTNAME LIKE 'ZZ%'");
            sb.AppendLine("OR D.DISTRICT LIKE 'ZZ%'");
            sb.AppendLine("OR D.STATE LIKE 'ZZ%'");

            sb.AppendLine("UNION");
            // Rule 4: only an explicit FALSE matches; a null ISACTIVE does not.
            AppendAlaInvalidOrgsBaseQuery(sb, "This organization is not active.");
            sb.AppendLine("WHERE O.ISACTIVE = FALSE");

            sb.AppendLine("UNION");
            AppendAlaInvalidOrgsBaseQuery(sb, "This organization does not have a valid category.");
            sb.AppendLine("WHERE O.CATEGORY LIKE '%internal%'");
            // This pattern has no trailing wildcard, so it matches only categories that end with
            // that text.
            sb.AppendLine("OR O.CATEGORY LIKE '%QA - District'");

            sb.AppendLine("UNION");
            AppendAlaInvalidOrgsBaseQuery(sb, "This organization does not have a valid type.");
            // Rule 6 matches a null TYPE or exactly 'Internal'. The parenthesis after it closes
            // the derived table IO that the outer clauses work on.
            sb.AppendLine("WHERE O.TYPE IS NULL");
            sb.AppendLine("OR O.TYPE = 'Internal') IO");
            // An empty search text disables the filter. Otherwise the text must appear in
            // ORGANIZATIONID, title and LMS display name run together, e.g. '17' matches
            // organization 1170 as well as any title containing '17'.
            sb.AppendLine("WHERE :searchText = '' OR ORGANIZATIONID || NVL(ORGANIZATIONTITLE, '') || NVL(LMSDISPLAYNAME, '') LIKE '%' || :searchText || '%'");
            sb.AppendLine("GROUP BY ORGANIZATIONID");
            // This order decides which organizations land on each page.
            sb.AppendLine("ORDER BY ORGANIZATIONTITLE, LMSDISPLAYNAME");
            sb.AppendLine("LIMIT :limit OFFSET :offset");

            return sb.ToString();
        }

        /// <summary>
        /// Appends the SELECT list and FROM clause shared by every organization branch, ending
        /// after alias O so the caller adds a JOIN or WHERE. One list keeps the column count and
        /// order equal across the UNION branches. Only ORGANIZATIONTITLE is trimmed.
        /// </summary>
        private static void AppendAlaInvalidOrgsBaseQuery(StringBuilder sb, string invalidationReason)
        {
            sb.AppendLine("SELECT O.ORGANIZATIONID,");
            sb.AppendLine("TRIM(O.ORGANIZATIONTITLE) AS ORGANIZATIONTITLE,");
            sb.AppendLine("O.PARENTORGANIZATIONID,");
            sb.AppendLine("O.ROOTORGANIZATIONID,");
            sb.AppendLine("O.ORGANIZATIONTYPEID,");
            sb.AppendLine("O.SOURCEEXTERNALID,");
            sb.AppendLine("O.CUSTOMERID,");
            sb.AppendLine("O.LMSDISPLAYNAME,");
            sb.AppendLine("O.ISACTIVE,");
            sb.AppendLine("O.CREATEDATE,");
            sb.AppendLine("O.UPDATEDATE,");
            sb.AppendLine("O.CATEGORY,");
            sb.AppendLine("O.TYPE,");
            sb.AppendLine("O.EXTERNALINSTITUTIONID,");

            // The reason is placed inside a SQL string literal as is, so it must not contain a
            // single quote.
            sb.AppendLine($"'{invalidationReason}' AS INVALIDATIONREASON");
            sb.AppendLine("FROM TALBERIA_PROD.LORVONO_DIM_MODEL.VW_GALLETEC_ALA_ADMIN_DB1_TBL_ORGANIZATION O");
        }

        /// <summary>
        /// Ordinals are looked up once by the outer SELECT aliases, so renaming an alias makes
        /// GetOrdinal throw.
        /// </summary>
        private static async Task<AlaInvalidOrgsResultModel> FetchAlaInvalidOrgsAsync(DbDataReader reader)
        {
            var categoryOrdinal = reader.GetOrdinal("CATEGORY");
            var createDateOrdinal = reader.GetOrdinal("CREATEDATE");
            var customerIdOrdinal = reader.GetOrdinal("CUSTOMERID");
            var externalInstitutionIdOrdinal = reader.GetOrdinal("EXTERNALINSTITUTIONID");
            var invalidationReasonOrdinal = reader.GetOrdinal("INVALIDATIONREASON");
            var isActiveOrdinal = reader.GetOrdinal("ISACTIVE");
            var lmsDisplayNameOrdinal = reader.GetOrdinal("LMSDISPLAYNAME");
            var orgIdOrdinal = reader.GetOrdinal("ORGANIZATIONID");
            var orgTitleOrdinal = reader.GetOrdinal("ORGANIZATIONTITLE");
            var orgTypeIdOrdinal = reader.GetOrdinal("ORGANIZATIONTYPEID");
            var parentOrgIdOrdinal = reader.GetOrdinal("PARENTORGANIZATIONID");
            var rootOrgIdOrdinal = reader.GetOrdinal("ROOTORGANIZATIONID");
            var sourceExternalIdOrdinal = reader.GetOrdinal("SOURCEEXTERNALID");
            var totalCountOrdinal = reader.GetOrdinal("TOTALCOUNT");
            var typeOrdinal = reader.GetOrdinal("TYPE");
            var updateDateOrdinal = reader.GetOrdinal("UPDATEDATE");

            var totalCount = 0L;
            var orgs = new List<AlaInvalidOrgModel>();

            while (await reader.ReadAsync())
            {
                // The value is the same on every row. An empty page, such as one whose offset is
                // past the last match, leaves TotalCount at 0.
                totalCount = await reader.GetFieldValueAsync<long>(totalCountOrdinal);

                // ISACTIVE and ORGANIZATIONID are read directly as bool and long, so they must be
                // non-null; the other columns go through
                // DataSourceHelper.GetNullableFieldValueAsync.
                orgs.Add(new AlaInvalidOrgModel
                {
                    Category = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, categoryOrdinal),
                    CreatedDate = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, createDateOrdinal),
                    CustomerId = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, customerIdOrdinal),
                    ExternalInstitutionId = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, externalInstitutionIdOrdinal),
                    InvalidationReason = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, invalidationReasonOrdinal),
                    IsActive = await reader.GetFieldValueAsync<bool>(isActiveOrdinal),
                    LmsDisplayName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, lmsDisplayNameOrdinal),
                    OrgId = await reader.GetFieldValueAsync<long>(orgIdOrdinal),
                    OrgTitle = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, orgTitleOrdinal),
                    OrgTypeId = await DataSourceHelper.GetNullableFieldValueAsync<long?>(reader, orgTypeIdOrdinal),
                    ParentOrgId = await DataSourceHelper.GetNullableFieldValueAsync<long?>(reader, parentOrgIdOrdinal),
                    RootOrgId = await DataSourceHelper.GetNullableFieldValueAsync<long?>(reader, rootOrgIdOrdinal),
                    SourceExternalId = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, sourceExternalIdOrdinal),
                    Type = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, typeOrdinal),
                    UpdatedDate = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, updateDateOrdinal)
                });
            }

            return new AlaInvalidOrgsResultModel
            {
                AlaInvalidOrgs = orgs,
                TotalCount = totalCount
            };
        }
    }
}
