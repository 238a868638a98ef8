/*
 * Runs the EmailLogDb migration plan each time the application starts. The plan has one step, from
 * the empty state to EmailLogCreateTable. It goes to an Upgrader that runs pending steps through
 * the executor inside scopes from the scope provider. The Upgrader records the reached state
 * through the key-value service, so later starts skip steps that already ran.
 */
using Application.Common.Migrations;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Migrations;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.Migrations;
using Umbraco.Cms.Infrastructure.Migrations.Upgrade;
using Umbraco.Cms.Infrastructure.Scoping;

namespace Application.Common.Migrations;

public class EmailLogDbMigration : INotificationHandler<UmbracoApplicationStartingNotification>
{
    private readonly IMigrationPlanExecutor _migrationPlanExecutor;
    private readonly IScopeProvider _scopeProvider;
    private readonly IKeyValueService _keyValueService;
    private readonly IRuntimeState _runtimeState;
    public IRuntimeState RuntimeState => _runtimeState;

    public EmailLogDbMigration(IScopeProvider scopeProvider, IMigrationPlanExecutor migrationPlanExecutor,
        IKeyValueService keyValueService, IRuntimeState runtimeState)
    {
        _migrationPlanExecutor = migrationPlanExecutor;
        _scopeProvider = scopeProvider;
        _keyValueService = keyValueService;
        _runtimeState = runtimeState;
    }

    public void Handle(UmbracoApplicationStartingNotification notification)
    {
        // Below the Run level, for example during install or upgrade, the handler returns without
        // migrating.
        if (_runtimeState.Level < Umbraco.Cms.Core.RuntimeLevel.Run) return;

        var migrationPlan = new MigrationPlan("EmailLogDb");
        // The empty string is the plan's initial state, and the step name becomes the stored state
        // once the step completes.
        migrationPlan.From(string.Empty)
            .To<EmailLogCreateTable>(nameof(EmailLogCreateTable));

        var upgrader = new Upgrader(migrationPlan);
        upgrader.Execute(_migrationPlanExecutor, _scopeProvider, _keyValueService);
    }
}
