/*
 * Registers the Lms data source manager and invalid org/user service as transient services;
 * TryAddTransient skips any interface that already has a registration. LmsInvalidOrgUserService
 * also needs an IConfigurationManager<ILmsConfiguration>, which must be resolvable from the same
 * container.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Dalrobex.Components.DataSourceServices.LmsDataService.Implementation;
using Dalrobex.Components.DataSourceServices.LmsDataService.Interfaces;

namespace Dalrobex.Components.DataSourceServices.LmsDataService.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the zone c data services.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns>IServiceCollection.</returns>
        public static IServiceCollection AddLmsDataServices(this IServiceCollection services)
        {
            services.TryAddTransient<ILmsDataSourceManager, LmsDataSourceManager>();
            services.TryAddTransient<ILmsInvalidOrgUserService, LmsInvalidOrgUserService>();
            return services;
        }
    }
}
