/*
 * Paging and search input shared by the invalid-record queries.
 */
namespace Dalrobex.Components.DataSourceServices.Shared.Models
{
    public class QueryParameters
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public string SearchText { get; set; }
    }
}
