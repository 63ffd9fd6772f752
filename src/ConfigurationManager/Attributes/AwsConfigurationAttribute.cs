/*
 * Attaches a parameter name to a property, at most one per property; the attribute only stores the
 * name and does nothing else.
 */
using System;

namespace Dalrobex.Components.ConfigurationManager.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class AwsConfigurationAttribute : Attribute
    {
        public AwsConfigurationAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; set; }
    }
}
