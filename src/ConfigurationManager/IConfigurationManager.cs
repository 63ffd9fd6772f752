/*
 * Covariant contract exposing a typed configuration object and the names of settings that fail
 * validation.
 */
using System.Collections.Generic;

namespace Dalrobex.Components.ConfigurationManager
{
    public interface IConfigurationManager<out T> where T: IConfiguration
    {
        T Configuration { get; }
        IEnumerable<string> GetInvalidConfiguration();
    }
}
