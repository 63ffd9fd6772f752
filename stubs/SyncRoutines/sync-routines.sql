-- Stand-ins for the production sync database's Zendesk pipeline routines (imports, cleanups, diffs) that SyncContext's
-- Execute* calls run. Load after src/SyncDatabase/sync-database.sql. Each returns an int: the number of rows it would work on.
CREATE FUNCTION ala_orgs_import() RETURNS integer LANGUAGE sql AS $$ SELECT count(*)::integer FROM "AlaOrganizations" $$;
CREATE FUNCTION ala_users_import() RETURNS integer LANGUAGE sql AS $$ SELECT count(*)::integer FROM "AlaUsers" $$;
CREATE FUNCTION robotify_org_cleanup() RETURNS integer LANGUAGE sql AS $$ SELECT count(*)::integer FROM "RobotifyOrg" $$;
CREATE FUNCTION robotify_user_cleanup() RETURNS integer LANGUAGE sql AS $$ SELECT count(*)::integer FROM "RobotifyUser" $$;
CREATE FUNCTION twig_org_cleanup() RETURNS integer LANGUAGE sql AS $$ SELECT count(*)::integer FROM "TwigOrg" $$;
CREATE FUNCTION twig_user_cleanup() RETURNS integer LANGUAGE sql AS $$ SELECT count(*)::integer FROM "TwigUser" $$;
CREATE FUNCTION zd_data_cleanup() RETURNS integer LANGUAGE sql AS $$ SELECT 0 $$;
CREATE FUNCTION zd_org_cleanup() RETURNS integer LANGUAGE sql AS $$ SELECT count(*)::integer FROM "StagingOrg" $$;
CREATE FUNCTION zd_user_cleanup() RETURNS integer LANGUAGE sql AS $$ SELECT count(*)::integer FROM "StagingUser" $$;
CREATE FUNCTION zd_org_diffs(full_refresh boolean) RETURNS integer LANGUAGE sql AS $$
    SELECT count(*)::integer FROM "StagingOrg" s WHERE full_refresh OR NOT EXISTS (SELECT FROM "Org" o WHERE o."Id" = s."Id") $$;
CREATE FUNCTION zd_user_diff(full_refresh boolean) RETURNS integer LANGUAGE sql AS $$
    SELECT count(*)::integer FROM "StagingUser" s WHERE full_refresh OR NOT EXISTS (SELECT FROM "User" u WHERE u."Id" = s."Id") $$;
CREATE FUNCTION zd_user_enrollments_diff(full_refresh boolean) RETURNS integer LANGUAGE sql AS $$
    SELECT count(*)::integer FROM "StagingUserEnrollment" s WHERE full_refresh OR NOT EXISTS
        (SELECT FROM "UserEnrollment" e WHERE e."UserZendeskId" = s."UserZendeskId" AND e."OrgZendeskId" = s."OrgZendeskId") $$;
