/*
 * Registers a pooled SyncContext whose PostgreSQL connection string is read from configuration
 * through the service provider, and exposes it through ISyncContext.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Dalrobex.Components.ConfigurationManager;
using Dalrobex.Components.SyncDatabase.Configurations;
using Dalrobex.Components.SyncDatabase.Contexts;

namespace Dalrobex.Components.SyncDatabase.Services
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddPostgresDatabase(this IServiceCollection services)
        {
            // The options lambda resolves the configuration manager from the provider, so it must
            // be registered before a context is first built; the pool keeps at most 128 contexts.
            services.AddDbContextPool<SyncContext>(
                (serviceProvider, options) =>
                {
                    var config = serviceProvider.GetService<IConfigurationManager<ISyncDatabaseConfiguration>>().Configuration;
                    options.UseNpgsql(config.SyncPostgresConnectionString, opt =>
                    {
                        opt.CommandTimeout(300); //max 5 mins
                    });
                }, 128);
            // Registered transient, so each resolution of ISyncContext constructs a SyncContext
            // instance.
            services.AddTransient<ISyncContext, SyncContext>();
            return services;
        }
    }
}
