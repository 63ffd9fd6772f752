/*
 * Exposes a short code for the application.
 */
namespace Dalrobex.Components.Shared
{
    public interface IApplicationIdentity
    {
        string ShortCode { get; }
    }
}
