using System;
using System.ComponentModel;
using System.Reflection;
using Amazon.SimpleSystemsManagement;
using Amazon.SimpleSystemsManagement.Model;
using Dalrobex.Components.ConfigurationManager.Attributes;

namespace Dalrobex.Components.ConfigurationManager
{
    /// <summary>
    /// Reads each property's [AwsConfiguration] parameter from the AWS Systems Manager Parameter Store, else its [DefaultValue].
    /// The client is built with the SDK's defaults, so the standard AWS environment settings choose the endpoint, region and keys.
    /// </summary>
    public class AwsConfigurationManager<T> : BaseConfigurationManager<T> where T : class, IConfiguration
    {
        private readonly IAmazonSimpleSystemsManagement _client = new AmazonSimpleSystemsManagementClient();

        protected override object GetConfigurationValue(PropertyInfo property)
        {
            var parameterName = property.GetCustomAttribute<AwsConfigurationAttribute>()?.ParameterName;
            var value = (parameterName == null ? null : GetParameterValue(parameterName))
                        ?? property.GetCustomAttribute<DefaultValueAttribute>()?.Value;

            return value == null ? string.Empty : Convert.ChangeType(value, property.PropertyType);
        }

        protected override bool HasValidValue(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        private string GetParameterValue(string parameterName)
        {
            try
            {
                var request = new GetParameterRequest { Name = parameterName, WithDecryption = true };
                return _client.GetParameterAsync(request).GetAwaiter().GetResult().Parameter.Value;
            }
            catch (ParameterNotFoundException)
            {
                return null;
            }
        }
    }
}
