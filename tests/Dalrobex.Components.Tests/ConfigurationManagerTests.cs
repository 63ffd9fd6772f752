/*
 * Checks how AwsConfigurationManager fills ILmsConfiguration. Served parameter strings are
 * converted to each property's type, and missing ones fall back to their DefaultValue. Properties
 * with neither become empty strings and are reported by GetInvalidConfiguration.
 */
using System.Collections.Generic;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.DataSourceServices.LmsDataService.Interfaces;
using Xunit;

namespace Dalrobex.Components.Tests
{
    public class ConfigurationManagerTests
    {
        /// <summary>
        /// Adds no members, so the last check shows that properties declared on the base interface
        /// are still read.
        /// </summary>
        public interface IInheritedLmsConfiguration : ILmsConfiguration
        {
        }

        [Fact]
        public void ServedAndDefaultValuesAreTypedAndTheRestAreInvalid()
        {
            TestEnvironment.SetParameters(new Dictionary<string, string>
            {
                ["lms/zone-c-reporting-server-name"] = "localhost,1433",
                ["lms/zone-c-reporting-username"] = "reporter",
                ["lms/realm-maximum"] = "4"
            });

            IConfigurationManager<ILmsConfiguration> manager = new AwsConfigurationManager<ILmsConfiguration>();
            var configuration = manager.Configuration;

            Assert.Equal("localhost,1433", configuration.ZoneCLmsReportingServerName);
            Assert.Equal("reporter", configuration.ZoneCLmsReportingUsername);
            // The served string "4" arrives converted to the number 4.
            Assert.Equal(4, configuration.LmsRealmMaximum);
            // Neither value is among the set parameters, so both come from their defaults.
            Assert.Equal(2, configuration.LmsRealmMinimum);
            Assert.Equal(25, configuration.LmsOrgBatchSize);
            // With no parameter and no default the value is string.Empty, which counts as invalid.
            Assert.Equal("", configuration.ZoneCLmsReportingPassword);
            // Lists exactly the two properties left empty, in this order.
            Assert.Equal(
                new[] { "ZoneCLmsReportingPassword", "ZoneCLmsRealmServerName" },
                manager.GetInvalidConfiguration());
            Assert.Equal(
                new[] { "ZoneCLmsReportingPassword", "ZoneCLmsRealmServerName" },
                new AwsConfigurationManager<IInheritedLmsConfiguration>().GetInvalidConfiguration());
        }
    }
}
