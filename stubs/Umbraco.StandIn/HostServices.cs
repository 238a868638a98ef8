// Stand-in for Umbraco CMS: the host services behind Umbraco Core's interfaces that the library's
// start-up job needs, and the start-up notification Umbraco publishes when the application starts.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using NPoco;
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Exceptions;
using Umbraco.Cms.Core.Migrations;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Semver;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.Migrations;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Scoping;

namespace Umbraco.StandIn;

public static class UmbracoStandInServiceCollectionExtensions
{
    /// <summary>Registers the stand-in host on the SQLite file of connection string "umbracoDbDSN".</summary>
    public static IServiceCollection AddUmbracoStandIn(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<IScopeProvider>(_ => new ScopeProvider(configuration.GetConnectionString("umbracoDbDSN")!));
        services.AddSingleton<IKeyValueService, KeyValueService>();
        services.TryAddSingleton<IRuntimeState, RuntimeState>();
        services.AddSingleton<IMigrationPlanExecutor, MigrationPlanExecutor>();
        services.AddSingleton<ServiceFactory>(provider => provider.GetService!);
        services.AddSingleton<IEventAggregator, EventAggregator>();
        services.AddHostedService<ApplicationStartingPublisher>();
        return services;
    }
}

/// <summary>Key/value pairs in table umbracoKeyValue of the stand-in's database.</summary>
public class KeyValueService : IKeyValueService
{
    private readonly IScopeProvider _scopeProvider;

    public KeyValueService(IScopeProvider scopeProvider) => _scopeProvider = scopeProvider;

    public string? GetValue(string key)
        => InScope(db => db.ExecuteScalar<string?>("SELECT \"value\" FROM umbracoKeyValue WHERE \"key\" = @0", key));

    public IReadOnlyDictionary<string, string?>? FindByKeyPrefix(string keyPrefix)
        => InScope(db => db.Fetch<KeyValueRow>("SELECT \"key\", \"value\" FROM umbracoKeyValue WHERE substr(\"key\", 1, length(@0)) = @0", keyPrefix)
            .ToDictionary(row => row.Key, row => row.Value));

    public void SetValue(string key, string value)
        => InScope(db => db.Execute(
            "INSERT INTO umbracoKeyValue (\"key\", \"value\", updated) VALUES (@0, @1, @2) ON CONFLICT (\"key\") DO UPDATE SET \"value\" = excluded.\"value\", updated = excluded.updated",
            key, value, DateTime.Now));

    public void SetValue(string key, string originValue, string newValue)
    {
        if (!TrySetValue(key, originValue, newValue))
        {
            throw new InvalidOperationException($"The value of key '{key}' is not '{originValue}'.");
        }
    }

    public bool TrySetValue(string key, string originValue, string newValue)
        => InScope(db => db.Execute("UPDATE umbracoKeyValue SET \"value\" = @2, updated = @3 WHERE \"key\" = @0 AND \"value\" = @1",
            key, originValue, newValue, DateTime.Now)) == 1;

    private T InScope<T>(Func<IUmbracoDatabase, T> action)
    {
        using var scope = _scopeProvider.CreateScope();
        // Creates the table on every call. In Umbraco the table is part of the installed schema.
        scope.Database.Execute("CREATE TABLE IF NOT EXISTS umbracoKeyValue (\"key\" TEXT NOT NULL PRIMARY KEY, \"value\" TEXT NULL, updated TEXT NOT NULL)");
        var result = action(scope.Database);
        scope.Complete();
        return result;
    }

    private class KeyValueRow
    {
        [Column("key")] public string Key { get; set; } = "";
        [Column("value")] public string? Value { get; set; }
    }
}

/// <summary>An installed, up-to-date site: level Run.</summary>
public class RuntimeState : IRuntimeState
{
    public Version Version => new(15, 3, 1);
    public string VersionComment => string.Empty;
    public SemVersion SemanticVersion => new(Version);
    public RuntimeLevel Level { get; private set; } = RuntimeLevel.Run;
    public RuntimeLevelReason Reason { get; private set; } = RuntimeLevelReason.Run;
    public string? CurrentMigrationState => null;
    public string? FinalMigrationState => null;
    public BootFailedException? BootFailedException => null;
    public IReadOnlyDictionary<string, object> StartupState { get; } = new Dictionary<string, object>();

    /// <summary>
    /// This is empty here, so the level stays Run or whatever Configure set. Umbraco works the
    /// level out from the database and install state.
    /// </summary>
    public void DetermineRuntimeLevel()
    {
    }

    /// <summary>
    /// The boot exception is ignored here, so BootFailedException stays null. Umbraco keeps it.
    /// </summary>
    public void Configure(RuntimeLevel level, RuntimeLevelReason reason, Exception? bootFailedException = null)
    {
        Level = level;
        Reason = reason;
    }
}

/// <summary>Sets StaticServiceProvider.Instance and publishes UmbracoApplicationStartingNotification at start.</summary>
public class ApplicationStartingPublisher : IHostedService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IEventAggregator _eventAggregator;
    private readonly IRuntimeState _runtimeState;

    public ApplicationStartingPublisher(IServiceProvider serviceProvider, IEventAggregator eventAggregator, IRuntimeState runtimeState)
    {
        _serviceProvider = serviceProvider;
        _eventAggregator = eventAggregator;
        _runtimeState = runtimeState;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        StaticServiceProvider.Instance = _serviceProvider;
        _eventAggregator.Publish(new UmbracoApplicationStartingNotification(_runtimeState.Level, false));
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
