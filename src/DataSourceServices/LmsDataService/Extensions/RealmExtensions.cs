/*
 * Formats a realm number with at least two digits, so 7 gives "07" and 12 stays "12".
 */
namespace Dalrobex.Components.DataSourceServices.LmsDataService.Extensions
{
    public static class RealmExtensions
    {
        public static string ToRealmString(this int realm) => realm.ToString().PadLeft(2, '0');
    }
}
