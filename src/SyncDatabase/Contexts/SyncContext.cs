/*
 * Exposes an Entity Framework Core context over a PostgreSQL sync database, with one DbSet per
 * table so callers can query and save entities through ISyncContext. Both constructors read the
 * sync database configuration from the injected configuration manager and keep it in a field. The
 * second constructor also hands prebuilt options to the base context. When EF Core configures the
 * context, OnConfiguring uses the stored connection string only if no provider was already set by
 * those options.
 */
namespace Dalrobex.Components.SyncDatabase.Contexts;

using ConfigurationManager;
using Configurations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Models;

public partial class SyncContext : DbContext, ISyncContext
{
    /// <summary>
    /// Holds the Configuration value read at construction, which OnConfiguring later uses for the
    /// connection string and command timeout setup.
    /// </summary>
    private readonly ISyncDatabaseConfiguration _configuration;

    /// <summary>
    /// With no DbContextOptions supplied, the base options start empty, so IsConfigured is false
    /// and OnConfiguring connects through Npgsql using the configured connection string.
    /// </summary>
    public SyncContext(IConfigurationManager<ISyncDatabaseConfiguration> configurationManager)
    {
        _configuration = configurationManager.Configuration;
    }


    /// <summary>
    /// The options go to the base context. If they already select a provider, OnConfiguring skips
    /// its own setup and the stored connection string is unused, although the configuration is
    /// still captured.
    /// </summary>
    public SyncContext(DbContextOptions<SyncContext> options,
        IConfigurationManager<ISyncDatabaseConfiguration> configurationManager)
        : base(options)
    {
        _configuration = configurationManager.Configuration;
    }

    

    /// <summary>
    /// EF Core assigns these DbSet properties when the context is created. The null! initializer
    /// only silences nullable warnings, and virtual lets a derived context or test double override
    /// each set.
    /// </summary>
    public virtual DbSet<AlaDataExtractionHistory> AlaDataExtractionHistory { get; set; } = null!;
    public virtual DbSet<AlaExternalSystem> AlaExternalSystem { get; set; } = null!;
    public virtual DbSet<AlaExternalSystemSettings> AlaExternalSystemSettings { get; set; } = null!;
    public virtual DbSet<AlaOrgDemograph> AlaOrgDemograph { get; set; } = null!;
    public virtual DbSet<AlaOrgType> AlaOrgType { get; set; } = null!;
    public virtual DbSet<AlaOrganizations> AlaOrganizations { get; set; } = null!;
    public virtual DbSet<AlaSettingsKey> AlaSettingsKey { get; set; } = null!;
    public virtual DbSet<AlaUserOrgs> AlaUserOrgs { get; set; } = null!;
    public virtual DbSet<AlaUsers> AlaUsers { get; set; } = null!;
    public virtual DbSet<GalletecOrg> GalletecOrg { get; set; } = null!;
    public virtual DbSet<GalletecUser> GalletecUser { get; set; } = null!;
    public virtual DbSet<GalletecView> GalletecView { get; set; } = null!;
    public virtual DbSet<BoxProduct> BoxProducts { get; set; } = null!;
    public virtual DbSet<BoxState> BoxStates { get; set; } = null!;
    public virtual DbSet<EmailStatLogs> EmailStatLogs { get; set; } = null!;
    public virtual DbSet<InternalUser> InternalUser { get; set; } = null!;
    public virtual DbSet<LmsOrg> LmsOrg { get; set; } = null!;
    public virtual DbSet<LmsUser> LmsUser { get; set; } = null!;
    public virtual DbSet<LearnzillionOrg> LearnzillionOrg { get; set; } = null!;
    public virtual DbSet<LearnzillionUser> LearnzillionUser { get; set; } = null!;
    public virtual DbSet<OdyOrg> OdyOrg { get; set; } = null!;
    public virtual DbSet<OdyUser> OdyUser { get; set; } = null!;
    public virtual DbSet<DalrolorOrg> DalrolorOrg { get; set; } = null!;
    public virtual DbSet<DalrolorUser> DalrolorUser { get; set; } = null!;
    public virtual DbSet<Org> Org { get; set; } = null!;
    public virtual DbSet<PreprocessedOrg> PreprocessedOrg { get; set; } = null!;
    public virtual DbSet<PreprocessedUser> PreprocessedUser { get; set; } = null!;
    public virtual DbSet<RobotifyOrg> RobotifyOrg { get; set; } = null!;
    public virtual DbSet<RobotifyOrgApi> RobotifyOrgApi { get; set; } = null!;
    public virtual DbSet<RobotifyUser> RobotifyUser { get; set; } = null!;
    public virtual DbSet<RobotifyUserApi> RobotifyUserApi { get; set; } = null!;
    public virtual DbSet<StagingOrg> StagingOrg { get; set; } = null!;
    public virtual DbSet<StagingUser> StagingUser { get; set; } = null!;
    public virtual DbSet<StagingUserEnrollment> StagingUserEnrollment { get; set; } = null!;
    public virtual DbSet<StagingUserId> StagingUserId { get; set; } = null!;
    public virtual DbSet<SyncStatus> SyncStatus { get; set; } = null!;
    public virtual DbSet<TempOrg> TempOrg { get; set; } = null!;
    public virtual DbSet<TempUser> TempUser { get; set; } = null!;
    public virtual DbSet<TempUserEnrollment> TempUserEnrollment { get; set; } = null!;
    public virtual DbSet<TwigDistrictApi> TwigDistrictApi { get; set; } = null!;
    public virtual DbSet<TwigOrg> TwigOrg { get; set; } = null!;
    public virtual DbSet<TwigOrgApi> TwigOrgApi { get; set; } = null!;
    public virtual DbSet<TwigOrgUsers> TwigOrgUsers { get; set; } = null!;
    public virtual DbSet<TwigUser> TwigUser { get; set; } = null!;
    public virtual DbSet<TwigUserApi> TwigUserApi { get; set; } = null!;
    public virtual DbSet<User> User { get; set; } = null!;
    public virtual DbSet<UserEnrollment> UserEnrollment { get; set; } = null!;
    public virtual DbSet<UserId> UserId { get; set; } = null!;
    public virtual DbSet<NetsuiteOrg> NetsuiteOrg { get; set; } = null!;

    

    /// <summary>
    /// EF Core calls this while initializing the context, before the first query or save, so the
    /// connection choice is fixed per instance.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Without this guard, options passed to the second constructor would be overwritten by a
        // second provider registration.
        if (!optionsBuilder.IsConfigured)
        {
            optionsBuilder.UseNpgsql(_configuration.SyncPostgresConnectionString, opts =>
            {
                // The timeout is in seconds, so every command this context sends may run up to
                // five minutes before Npgsql cancels it.
                opts.CommandTimeout(300);
            });
        }
    }

    
}
