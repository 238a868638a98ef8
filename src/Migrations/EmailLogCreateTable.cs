/*
 * Migration step that creates the _EmailLog table from EmailLogSchema, or only logs at debug level
 * when that table already exists.
 */
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Infrastructure.Migrations;

namespace Application.Common.Migrations;

public class EmailLogCreateTable : MigrationBase
{
    public EmailLogCreateTable(IMigrationContext context) : base(context)
    {
    }

    protected override void Migrate()
    {
        Logger.LogDebug("Running migration '{MigrationStep}'", nameof(EmailLogCreateTable));

        // The existence check lets the step run against a database that already has the table
        // without failing.
        if (TableExists("_EmailLog") == false)
            Create.Table<EmailLogSchema>().Do();
        else
            Logger.LogDebug("The database table '{DbTable}' already exists, skipping", "_EmailLog");
    }
}
