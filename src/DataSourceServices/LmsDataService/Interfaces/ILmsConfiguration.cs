/*
 * Declares the LMS settings: batch sizes for orgs and users, a realm minimum and maximum, and the
 * Zone C reporting server name, credentials and realm server name. Each is tagged with an lms/
 * parameter name. Only the four integer settings carry System.ComponentModel DefaultValue
 * attributes; the string settings have none.
 */
using System.ComponentModel;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.ConfigurationManager.Attributes;

namespace Dalrobex.Components.DataSourceServices.LmsDataService.Interfaces
{
    public interface ILmsConfiguration : IConfiguration
    {
        [AwsConfiguration("lms/org-batch-size")]
        [DefaultValue(25)]
        int LmsOrgBatchSize { get; }

        [AwsConfiguration("lms/user-batch-size")]
        [DefaultValue(10000)]
        int LmsUserBatchSize { get; }

        /// <summary>
        /// With the defaults, the realm bounds are 2 and 24.
        /// </summary>
        [AwsConfiguration("lms/realm-minimum")]
        [DefaultValue(2)]
        int LmsRealmMinimum { get; }

        [AwsConfiguration("lms/realm-maximum")]
        [DefaultValue(24)]
        int LmsRealmMaximum { get; }

        [AwsConfiguration("lms/zone-c-reporting-server-name")]
        string ZoneCLmsReportingServerName { get; }

        [AwsConfiguration("lms/zone-c-reporting-username")]
        string ZoneCLmsReportingUsername { get; }

        [AwsConfiguration("lms/zone-c-reporting-password")]
        string ZoneCLmsReportingPassword { get; }

        [AwsConfiguration("lms/zone-c-realm-server-name")]
        string ZoneCLmsRealmServerName { get; }
    }
}
