/*
 * Registers the Ow data source manager and the invalid org and user service with dependency
 * injection.
 */
using Microsoft.Extensions.DependencyInjection;
using Dalrobex.Components.DataSourceServices.OwDataService.Implementation;
using Dalrobex.Components.DataSourceServices.OwDataService.Interfaces;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Dalrobex.Components.DataSourceServices.OwDataService
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddOwDataServices(this IServiceCollection services)
        {
            // TryAddTransient skips the registration if the interface is already registered, so
            // earlier registrations win. Transient lifetime gives each resolution its own manager
            // and its own stored connection settings.
            services.TryAddTransient<IOwDataSourceManager, OwDataSourceManager>();
            services.TryAddTransient<IOwInvalidOrgUserService, OwInvalidOrgUserService>();

            return services;
        }
    }
}
