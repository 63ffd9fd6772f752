/*
 * Marker interface with no members, used to constrain configuration types.
 */
namespace Dalrobex.Components.ConfigurationManager
{
    public interface IConfiguration
    {
    }
}
