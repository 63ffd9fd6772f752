namespace Dalrobex.Components.DataSourceServices.LmsDataService
{
    public static partial class Constants
    {
        public static class Resources
        {
            // TEMPORARY: replaced by the LMS issue (8).
            public const string LmsInvalidOrgsQuery = "";
            public const string LmsInvalidUsersQuery = "";
        }
    }
}
