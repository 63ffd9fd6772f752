/*
 * Registers three Ala interfaces with the dependency injection container as transient, so each
 * resolution gets a new instance. TryAddTransient leaves in place any registration already made
 * for the same interface. Calling this twice, or after custom registrations, does not replace
 * them.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Dalrobex.Components.DataSourceServices.AlaDataService.Implementation;
using Dalrobex.Components.DataSourceServices.AlaDataService.Interfaces;
namespace Dalrobex.Components.DataSourceServices.AlaDataService
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the ala data services.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns>IServiceCollection.</returns>
        public static IServiceCollection AddAlaDataServices(this IServiceCollection services)
        {
            services.TryAddTransient<IAlaExtractService, AlaExtractService>();
            services.TryAddTransient<IAlaDataSourceManager, AlaDataSourceManager>();
            services.TryAddTransient<IAlaInvalidOrgUserService, AlaInvalidOrgUserService>();
            return services;
        }
    }
}
