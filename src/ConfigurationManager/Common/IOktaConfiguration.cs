/*
 * Declares the Okta settings, which are the API token, client id, client secret, device token and
 * URL, each tagged with its okta/ parameter name.
 */
using Dalrobex.Components.ConfigurationManager.Attributes;

namespace Dalrobex.Components.ConfigurationManager.Common
{
    public interface IOktaConfiguration : IConfiguration
    {
        [AwsConfiguration("okta/okta-api-token")]
        string OktaApiToken { get; }

        [AwsConfiguration("okta/okta-clientid")]
        string OktaClientId { get; }

        [AwsConfiguration("okta/okta-client-secret")]
        string OktaClientSecret { get; }

        [AwsConfiguration("okta/okta-device-token")]
        string OktaDeviceToken { get; }

        [AwsConfiguration("okta/okta-url")]
        string OktaUrl { get; }
    }
}
