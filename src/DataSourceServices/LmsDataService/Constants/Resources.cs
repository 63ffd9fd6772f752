/*
 * SQL texts that list LMS organizations and users failing simple validity checks. Each row carries
 * a reason string and the total number of matches, and the results are filtered by @searchText and
 * paged by @offset and @limit.
 */
namespace Dalrobex.Components.DataSourceServices.LmsDataService
{
    public static partial class Constants
    {
        public static class Resources
        {
            /// <summary>
            /// CONCAT skips NULL parts, so only matched CASEs add text, and a row with no match
            /// gets '' and is dropped. Each reason ends in a space, and RTRIM removes the one after
            /// the last reason. NOT LIKE '__%' flags names shorter than two characters after
            /// trimming. A name "Demo Test" with a plain description and customer type yields "This
            /// is a demo organization. This is a test organization." The window count is taken
            /// before OFFSET/FETCH, so it covers all matches, not just the page.
            /// </summary>
            public const string LmsInvalidOrgsQuery = """
                SELECT *, CAST(COUNT(*) OVER () AS int) AS "TotalCount"
                FROM (SELECT O."ID", O."Name", O."Description", O."CustomerType", O."State", O."DateCreated", O."DistrictID",
                O."ExternalID", O."NWEA", O."Renaissance", O."Scantron", O."Realm", O."Tags", RTRIM(CONCAT(
                CASE WHEN TRIM(O."Name") NOT LIKE '__%' THEN 'This organization does not have a valid name. ' END,
                CASE WHEN LOWER(CONCAT(O."Name", ' ', O."Description")) LIKE '%demo%' THEN 'This is a demo organization. ' END,
                CASE WHEN LOWER(CONCAT(O."Name", ' ', O."Description")) LIKE '%test%' THEN 'This is a test organization. ' END,
                CASE WHEN LOWER(CONCAT(O."CustomerType", ' ', O."Name", ' ', O."Tags")) LIKE '%internal%' THEN 'This is an internal organization.' END)) AS "InvalidationReasons"
                FROM "Organizations" O) I
                WHERE "InvalidationReasons" <> ''
                AND (@searchText = '' OR LOWER(CONCAT("ID", ' ', "Name", ' ', "Description")) LIKE LOWER(CONCAT('%', @searchText, '%')))
                ORDER BY "Name", "ID"
                OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY
                """;

            public const string LmsInvalidUsersQuery = """
                SELECT *, CAST(COUNT(*) OVER () AS int) AS "TotalCount"
                FROM (SELECT U."ID", U."UserName", TRIM(CONCAT(U."FirstName", ' ', U."LastName")) AS "FullName", U."Email",
                U."SchoolID", U."DistrictID", U."GroupID", U."SchoolType", U."Tags", RTRIM(CONCAT(
                CASE WHEN TRIM(U."FirstName") = '' OR TRIM(U."LastName") = '' THEN 'This user does not have a valid first or last name. ' END,
                CASE WHEN U."Email" NOT LIKE '_%@_%._%' OR LOWER(U."Email") LIKE '%@example.%' OR LOWER(U."Email") LIKE '%@test.%'
                OR LOWER(U."Email") LIKE '%noemail%' OR LOWER(U."Email") LIKE '%@no.%' THEN 'This user does not have a valid email address. ' END,
                CASE WHEN LOWER(CONCAT(U."FirstName", ' ', U."LastName", ' ', U."UserName")) LIKE '%demo%' THEN 'This is a demo user. ' END,
                CASE WHEN LOWER(CONCAT(U."FirstName", ' ', U."LastName", ' ', U."UserName")) LIKE '%test%' THEN 'This is a test user. ' END,
                CASE WHEN LOWER(U."Tags") LIKE '%internal%' THEN 'This is an internal user.' END)) AS "InvalidationReasons"
                FROM "Users" U) I
                WHERE "InvalidationReasons" <> ''
                AND (@searchText = '' OR LOWER(CONCAT("ID", ' ', "UserName", ' ', "FullName", ' ', "Email")) LIKE LOWER(CONCAT('%', @searchText, '%')))
                ORDER BY "FullName", "ID"
                OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY
                """;
        }
    }
}
