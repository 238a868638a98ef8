/*
 * Runs EmailLogDbMigration against a temporary SQLite file by starting and stopping a generic
 * host, then inspects the file with raw queries. The migration is registered as a handler of the
 * application-starting notification, so each host start is what triggers it. A key-value row under
 * EmailLogDb records how far the plan has run. The tests check that a recorded state stops the
 * step from running again, that an existing table is left alone and that nothing happens below
 * runtime level Run.
 */
using Application.Common.Migrations;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Services;
using Umbraco.StandIn;

namespace Application.Common.Tests;

public sealed class EmailLogMigrationTests : IDisposable
{
    /// <summary>
    /// A fresh file name per test instance keeps tests from sharing a database; Dispose deletes it.
    /// </summary>
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"emaillog-{Guid.NewGuid():N}.sqlite");

    public void Dispose() => File.Delete(_file);

    private async Task StartSiteAsync(IRuntimeState? runtimeState = null)
    {
        var builder = Host.CreateApplicationBuilder();
        // Pooling=False makes each connection release the file when closed, so the test's own
        // queries and the final File.Delete are not blocked by pooled handles.
        builder.Configuration["ConnectionStrings:umbracoDbDSN"] = $"Data Source={_file};Pooling=False";
        // Only the runtime-level test passes a state; the other tests rely on whatever
        // AddUmbracoStandIn registers.
        if (runtimeState != null)
        {
            builder.Services.AddSingleton(runtimeState);
        }

        builder.Services.AddUmbracoStandIn(builder.Configuration);
        builder.Services.AddTransient<INotificationHandler<UmbracoApplicationStartingNotification>, EmailLogDbMigration>();
        using var host = builder.Build();
        await host.StartAsync();
        await host.StopAsync();
    }

    private List<string> Query(string sql)
    {
        using var connection = new SqliteConnection($"Data Source={_file};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        using var reader = command.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
        {
            rows.Add(string.Join(" ", Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i))));
        }

        return rows;
    }

    /// <summary>
    /// Null when no state has been stored yet; SingleOrDefault throws if the key appears more than
    /// once.
    /// </summary>
    private string? State() => Query("SELECT value FROM umbracoKeyValue WHERE key = 'EmailLogDb'").SingleOrDefault();

    [Fact]
    public async Task Start_creates_the_EmailLog_table_from_the_schema_and_stores_the_plan_state()
    {
        await StartSiteAsync();

        // name, not null, primary key
        Assert.Equal(new[]
        {
            "id 1 1", "type 0 0", "url 0 0", "from 0 0", "fromName 0 0", "to 0 0", "cc 0 0", "bcc 0 0",
            "subject 0 0", "message 0 0", "created 1 0"
        }, Query("SELECT name, \"notnull\", pk FROM pragma_table_info('_EmailLog')"));
        Assert.Contains("AUTOINCREMENT", Query("SELECT sql FROM sqlite_master WHERE name = '_EmailLog'").Single());
        Assert.Equal("EmailLogCreateTable", State());
    }

    [Fact]
    public async Task A_second_start_keeps_the_rows_and_runs_no_step_again()
    {
        await StartSiteAsync();
        // A row inserted between starts shows whether the second start rebuilt the table.
        Query("INSERT INTO _EmailLog (\"to\", created) VALUES ('jane@example.com', '2026-01-01')");

        await StartSiteAsync();
        Assert.Equal("jane@example.com", Query("SELECT \"to\" FROM _EmailLog").Single());

        // After the table is dropped, a third start still creates nothing, so the stored state
        // alone, not the table's presence, decides whether the step runs.
        Query("DROP TABLE _EmailLog");
        await StartSiteAsync();
        Assert.Empty(Query("SELECT name FROM sqlite_master WHERE name = '_EmailLog'"));
        Assert.Equal("EmailLogCreateTable", State());
    }

    [Fact]
    public async Task An_existing_EmailLog_table_is_left_as_it_is_and_the_state_is_stored()
    {
        // A table of another shape made before the first start survives unchanged, yet the plan
        // state is still recorded.
        Query("CREATE TABLE _EmailLog (note TEXT)");

        await StartSiteAsync();

        Assert.Equal("note", Query("SELECT name FROM pragma_table_info('_EmailLog')").Single());
        Assert.Equal("EmailLogCreateTable", State());
    }

    [Fact]
    public async Task Below_runtime_level_Run_no_table_is_made()
    {
        var runtimeState = new RuntimeState();
        // Install level with an empty-database reason is below Run, so the handler must skip the
        // migration.
        runtimeState.Configure(RuntimeLevel.Install, RuntimeLevelReason.InstallEmptyDatabase);

        await StartSiteAsync(runtimeState);

        Assert.Empty(Query("SELECT name FROM sqlite_master WHERE name = '_EmailLog'"));
    }
}
