/*
 * Contract for an asynchronous extraction of Ala users and organizations.
 */
using System.Threading.Tasks;

namespace Dalrobex.Components.DataSourceServices.AlaDataService.Interfaces
{
    public interface IAlaExtractService
    {
        Task ExtractAlaUsersOrgs();
    }
}
