/*
 * Finds users that break at least one data-quality rule and returns one page of them along with
 * the total match count. GetFilteredAlaInvalidUsersPagedAsync builds the SQL with
 * GetAlaInvalidUsersCommandText. It runs that SQL through the data source manager stored by the
 * other part of this partial class, then maps the rows with FetchAlaInvalidUsersAsync. Each rule
 * branch gets its columns from AppendAlaInvalidUsersBaseQuery and tags its rows with a fixed
 * reason sentence. The outer query merges a user's branches into one row.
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
    public sealed partial class AlaInvalidOrgUserService
    {
        /// <summary>
        /// The command text references :searchText, :limit and :offset, so parameters must carry
        /// values for those three names. The reader is disposed only after every row has been
        /// mapped.
        /// </summary>
        public async Task<AlaInvalidUsersResultModel> GetFilteredAlaInvalidUsersPagedAsync(QueryParameters parameters)
        {
            var commandText = GetAlaInvalidUsersCommandText();

            using (var reader = await _alaDataSourceManager.TryGetReaderAsync(commandText, parameters))
            {
                return await FetchAlaInvalidUsersAsync(reader);
            }
        }

        /// <summary>
        /// Builds one SELECT that unions four rule branches inside a derived table: no
        /// organization, suspicious email, missing or placeholder name, and ID below 1. It then
        /// searches, groups, sorts and pages the merged rows. The text is the same on every call;
        /// only the bound parameters change the result.
        /// </summary>
        private static string GetAlaInvalidUsersCommandText()
        {
            var sb = new StringBuilder();

            // There is one output row per USERID. All branches carry the same user columns for a
            // given user, so MAX just keeps that value, while the differing reasons are collected
            // by LISTAGG.
            sb.AppendLine("SELECT USERID,");
            sb.AppendLine("MAX(LOGINNAME) AS LOGINNAME,");
            sb.AppendLine("MAX(FIRSTNAME) AS FIRSTNAME,");
            sb.AppendLine("MAX(LASTNAME) AS LASTNAME,");
            sb.AppendLine("MAX(EMAIL) AS EMAIL,");
            sb.AppendLine("MAX(FIRSTLOGINDATE) AS FIRSTLOGINDATE,");
            sb.AppendLine("MAX(LASTLOGINDATE) AS LASTLOGINDATE,");
            sb.AppendLine("MAX(CREATEDDATE) AS CREATEDDATE,");
            sb.AppendLine("MAX(UPDATEDATE) AS UPDATEDATE,");
            sb.AppendLine("MAX(GRADELEVELID) AS GRADELEVELID,");
            sb.AppendLine("MAX(NWEAID) AS NWEAID,");
            sb.AppendLine("MAX(EXTERNALID) AS EXTERNALID,");
            sb.AppendLine("MAX(RENAISSANCEID) AS RENAISSANCEID,");
            // A user with no organization and an email under '@test.' gets both reason sentences
            // in one string, separated by a space; the query does not set their order.
            sb.AppendLine("LISTAGG(INVALIDATIONREASON, ' ') AS INVALIDATIONREASON,");
            // The window count runs after GROUP BY and before LIMIT. With 230 matching users and a
            // limit of 50, each of the 50 rows carries 230.
            sb.AppendLine("COUNT(*) OVER () AS TOTALCOUNT");
            sb.AppendLine("FROM (");

            // Rule 1: the LEFT OUTER JOIN with the IS NULL test keeps users that have no row at
            // all in the user–organization view.
            AppendAlaInvalidUsersBaseQuery(sb, "This user does not belong to an organization.");
            sb.AppendLine("LEFT OUTER JOIN TALBERIA_PROD.LORVONO_DIM_MODEL.VW_GALLETEC_ALA_USER_DB1_USER_ORGANIZATIONS UO");
            sb.AppendLine("ON U.USERID = UO.USERID");
            sb.AppendLine("LEFT JOIN TALBERIA_PROD.LORVONO_DIM_MODEL.VW_GALLETEC_ALA_ADMIN_DB1_TBL_ORGANIZATION O");
            sb.AppendLine("ON UO.ORGANIZATIONID = O.ORGANIZATIONID");
            sb.AppendLine("WHERE UO.ORGANIZATIONID IS NULL");

            // UNION drops duplicate rows. Each branch emits a different reason literal, so a user
            // matching two rules still yields two rows here, and GROUP BY merges them later.
            sb.AppendLine("UNION");
            AppendAlaInvalidUsersBaseQuery(sb, "This user does not have a valid email address.");
            sb.AppendLine("WHERE U.EMAIL LIKE '%@test.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%demo%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@email.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@fakeemail.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@no.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@nobody.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@noemail.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@nomail.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@notreal.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@password.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@sample.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@unknown.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%calritro%'");
            sb.AppendLine("OR U.EMAIL LIKE '%talberiaed%'");
            sb.AppendLine("OR U.EMAIL LIKE '%tornenix%'");
            sb.AppendLine("OR U.EMAIL LIKE '%bridevik%'");
            sb.AppendLine("OR U.EMAIL LIKE '%dalrolor%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@unknown%'");
            sb.AppendLine("OR U.EMAIL LIKE '%teacher.com%'");
            sb.AppendLine("OR U.EMAIL LIKE '%edgetest%'");
            sb.AppendLine("OR U.EMAIL LIKE '%123@abc.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@example.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@noname.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@none.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@noone.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@null.%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@testemail%'");
            sb.AppendLine("OR U.EMAIL LIKE '%..%'");
            sb.AppendLine("OR U.EMAIL LIKE '%.org-%'");
            sb.AppendLine("OR U.EMAIL LIKE '%@mail.com'");
            // In LIKE the underscore matches any single character, so this pattern also matches
            // text such as '.orgXDUP'.
            sb.AppendLine("OR U.EMAIL LIKE '%.org_DUP'");
            sb.AppendLine("OR U.EMAIL LIKE '%old'");
            sb.AppendLine("OR U.EMAIL LIKE '%email'");
            sb.AppendLine("OR U.EMAIL LIKE '%,'");
            sb.AppendLine("OR U.EMAIL LIKE '%;'");
            sb.AppendLine("OR U.EMAIL LIKE '%>'");
            sb.AppendLine("OR U.EMAIL LIKE '%]'");
            sb.AppendLine("OR U.EMAIL LIKE '%?'");
            sb.AppendLine("OR U.EMAIL LIKE '%.O'");
            sb.AppendLine("OR U.EMAIL LIKE '%.nety'");
            sb.AppendLine("OR U.EMAIL LIKE '%orgx'");
            sb.AppendLine("OR U.EMAIL LIKE '%.lcom'");
            sb.AppendLine("OR U.EMAIL LIKE '%.NBSP'");
            sb.AppendLine("OR U.EMAIL LIKE '%.orgp8m'");
            sb.AppendLine("OR U.EMAIL LIKE '%.old2'");
            // These addresses are compared as whole values, so other addresses on the same domains
            // are not flagged by this list.
            sb.AppendLine("OR U.EMAIL IN (");
            sb.AppendLine("'noemaile2020@noemail2020.com',");
            sb.AppendLine("'no@mail.com',");
            sb.AppendLine("'noemail@noemail.com',");
            sb.AppendLine("'noemail@noreply.com',");
            sb.AppendLine("'noreply@zalvivel.com',");
            sb.AppendLine("'11@gmail.com',");
            sb.AppendLine("'123@yahoo.com',");
            sb.AppendLine("'1@1.com',");
            sb.AppendLine("'1@2.com',");
            sb.AppendLine("'1@a.com',");
            sb.AppendLine("'1@gmail.com',");
            sb.AppendLine("'a@a.com',");
            sb.AppendLine("'a@b.com',");
            sb.AppendLine("'admin@edgenuiy.com',");
            sb.AppendLine("'c@c.com',");
            sb.AppendLine("'EDGE@EDGE.COM',");
            sb.AppendLine("'example@email.com',");
            sb.AppendLine("'fixme@please.com',");
            sb.AppendLine("'email@NoSSO',");
            sb.AppendLine("'na@here.com',");
            sb.AppendLine("'no@email.com',");
            sb.AppendLine("'no@no.cm',");
            sb.AppendLine("'noemail@gmail.com',");
            sb.AppendLine("'nomail@nomail.com',");
            sb.AppendLine("'noname@gmail.com',");
            sb.AppendLine("'noreply@reply.com',");
            sb.AppendLine("'pc@edge.com',");
            sb.AppendLine("'sample@sample.com',");
            sb.AppendLine("'teacher@teacher.com',");
            sb.AppendLine("'unknown@unknown.com',");
            sb.AppendLine("'yahoo@yahoo.com')");

            sb.AppendLine("UNION");
            // Rule 3: NVL turns null parts into empty strings before concatenating. A null first
            // name with a null last name gives length 0, so the user is flagged; the same
            // concatenation is searched for placeholder words.
            AppendAlaInvalidUsersBaseQuery(sb, "This user does not have a valid first or last name.");
            sb.AppendLine("WHERE LEN(NVL(U.FIRSTNAME, '') || NVL(U.LASTNAME, '')) = 0");
            sb.AppendLine("OR NVL(U.FIRSTNAME, '') || NVL(U.LASTNAME, '') LIKE '%demo%'");
            sb.AppendLine("OR NVL(U.FIRSTNAME, '') || NVL(U.LASTNAME, '') LIKE '%Test%'");
            sb.AppendLine("OR NVL(U.FIRSTNAME, '') || NVL(U.LASTNAME, '') LIKE '%do_not_use%'");

            sb.AppendLine("UNION");
            // Rule 4 flags user IDs of zero or below.
            AppendAlaInvalidUsersBaseQuery(sb, "This user does not have a valid ID.");
            // The parenthesis closes the derived table IU opened after FROM. The outer WHERE,
            // GROUP BY, ORDER BY and LIMIT that follow work on the merged branch rows.
            sb.AppendLine("WHERE U.USERID < 1) IU");
            sb.AppendLine("WHERE :searchText = '' OR USERID || NVL(LOGINNAME, '') || NVL(FIRSTNAME, '') || NVL(LASTNAME, '') || NVL(EMAIL, '') LIKE '%' || :searchText || '%'");
            sb.AppendLine("GROUP BY USERID");
            // These are the aggregated output columns, and this order decides which users land on
            // each page.
            sb.AppendLine("ORDER BY FIRSTNAME, LASTNAME");
            // OFFSET counts grouped users, so a limit of 50 with an offset of 100 returns the
            // third page of 50.
            sb.AppendLine("LIMIT :limit OFFSET :offset");

            return sb.ToString();
        }

        /// <summary>
        /// Appends the SELECT list and FROM clause shared by every user branch. It ends right after
        /// alias U, so the caller appends a JOIN or WHERE. Using one list keeps the column count
        /// and order equal across the UNION branches.
        /// </summary>
        private static void AppendAlaInvalidUsersBaseQuery(StringBuilder sb, string invalidationReason)
        {
            sb.AppendLine("SELECT U.USERID,");
            sb.AppendLine("TRIM(U.LOGINNAME) AS LOGINNAME,");
            sb.AppendLine("TRIM(U.FIRSTNAME) AS FIRSTNAME,");
            sb.AppendLine("TRIM(U.LASTNAME) AS LASTNAME,");
            sb.AppendLine("TRIM(U.EMAIL) AS EMAIL,");
            sb.AppendLine("U.FIRSTLOGINDATE,");
            sb.AppendLine("U.LASTLOGINDATE,");
            sb.AppendLine("U.CREATEDDATE,");
            sb.AppendLine("U.UPDATEDATE,");
            sb.AppendLine("U.GRADELEVELID,");
            sb.AppendLine("U.NWEAID,");
            sb.AppendLine("U.EXTERNALID,");
            sb.AppendLine("U.RENAISSANCEID,");

            // The reason is placed inside a SQL string literal as is, so it must not contain a
            // single quote.
            sb.AppendLine($"'{invalidationReason}' AS INVALIDATIONREASON");
            sb.AppendLine("FROM TALBERIA_PROD.LORVONO_DIM_MODEL.VW_GALLETEC_ALA_USER_DB1_USERS U");
        }

        /// <summary>
        /// Ordinals are looked up once by column name, so the outer SELECT aliases must match these
        /// names or GetOrdinal throws.
        /// </summary>
        private static async Task<AlaInvalidUsersResultModel> FetchAlaInvalidUsersAsync(DbDataReader reader)
        {
            var createdDateOrdinal = reader.GetOrdinal("CREATEDDATE");
            var emailOrdinal = reader.GetOrdinal("EMAIL");
            var externalIdOrdinal = reader.GetOrdinal("EXTERNALID");
            var invalidationReasonOrdinal = reader.GetOrdinal("INVALIDATIONREASON");
            var firstLoginOrdinal = reader.GetOrdinal("FIRSTLOGINDATE");
            var firstNameOrdinal = reader.GetOrdinal("FIRSTNAME");
            var gradeLevelOrdinal = reader.GetOrdinal("GRADELEVELID");
            var lastLoginOrdinal = reader.GetOrdinal("LASTLOGINDATE");
            var lastNameOrdinal = reader.GetOrdinal("LASTNAME");
            var loginNameOrdinal = reader.GetOrdinal("LOGINNAME");
            var nweaIdOrdinal = reader.GetOrdinal("NWEAID");
            var renaissanceIdOrdinal = reader.GetOrdinal("RENAISSANCEID");
            var totalCountOrdinal = reader.GetOrdinal("TOTALCOUNT");
            var updatedDateOrdinal = reader.GetOrdinal("UPDATEDATE");
            var userIdOrdinal = reader.GetOrdinal("USERID");

            var totalCount = 0L;
            var users = new List<AlaInvalidUserModel>();

            while (await reader.ReadAsync())
            {
                // TOTALCOUNT is equal on every row, so keeping the last value read is enough. If
                // the page is empty, for instance when the offset is past the last match, no row
                // is read and TotalCount stays 0.
                totalCount = await reader.GetFieldValueAsync<long>(totalCountOrdinal);

                // Nullable columns go through DataSourceHelper.GetNullableFieldValueAsync; USERID
                // is read directly as a long.
                users.Add(new AlaInvalidUserModel
                {
                    CreatedDate = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, createdDateOrdinal),
                    Email = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, emailOrdinal),
                    ExternalId = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, externalIdOrdinal),
                    InvalidationReason = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, invalidationReasonOrdinal),
                    FirstLogin = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, firstLoginOrdinal),
                    FirstName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, firstNameOrdinal),
                    GradeLevel = await DataSourceHelper.GetNullableFieldValueAsync<long?>(reader, gradeLevelOrdinal),
                    LastLogin = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, lastLoginOrdinal),
                    LastName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, lastNameOrdinal),
                    LoginName = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, loginNameOrdinal),
                    NweaId = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, nweaIdOrdinal),
                    RenaissanceId = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, renaissanceIdOrdinal),
                    UpdatedDate = await DataSourceHelper.GetNullableFieldValueAsync<string>(reader, updatedDateOrdinal),
                    UserId = await reader.GetFieldValueAsync<long>(userIdOrdinal)
                });
            }

            return new AlaInvalidUsersResultModel
            {
                AlaInvalidUsers = users,
                TotalCount = totalCount
            };
        }
    }
}
