// Stand-in for Umbraco CMS (Umbraco.Cms.Infrastructure): migration plans, their steps and the
// upgrader that runs a plan from the state stored under its name.
using System.Reflection;
using Microsoft.Extensions.Logging;
using NPoco;
using Umbraco.Cms.Core.Migrations;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.Migrations;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;
using Umbraco.Cms.Infrastructure.Scoping;

namespace Umbraco.Cms.Core.Migrations
{
    public interface IMigrationPlanExecutor
    {
        /// <summary>Runs the plan's steps from fromState in one scope and returns the final state.</summary>
        string Execute(MigrationPlan plan, string fromState);
    }
}

namespace Umbraco.Cms.Infrastructure.Migrations
{
    public class MigrationPlan
    {
        private string _lastState = string.Empty;

        public MigrationPlan(string name) => Name = name;

        public string Name { get; }

        /// <summary>The step and target state that follow each state.</summary>
        public Dictionary<string, (Type MigrationType, string TargetState)> Transitions { get; } = new();

        public MigrationPlan From(string sourceState)
        {
            _lastState = sourceState;
            return this;
        }

        public MigrationPlan To<TMigration>(string targetState) where TMigration : MigrationBase
        {
            Transitions.Add(_lastState, (typeof(TMigration), targetState));
            _lastState = targetState;
            return this;
        }
    }

    public interface IMigrationContext
    {
        IUmbracoDatabase Database { get; }

        ILogger Logger { get; }
    }

    public record MigrationContext(IUmbracoDatabase Database, ILogger Logger) : IMigrationContext;

    public abstract class MigrationBase
    {
        protected MigrationBase(IMigrationContext context) => Context = context;

        protected IMigrationContext Context { get; }

        protected ILogger Logger => Context.Logger;

        protected CreateBuilder Create => new(Context.Database);

        /// <summary>
        /// Reads only SQLite's sqlite_master table. Umbraco asks the database's SQL syntax provider
        /// instead.
        /// </summary>
        protected bool TableExists(string tableName) => Context.Database.ExecuteScalar<int>(
            "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @0", tableName) > 0;

        protected abstract void Migrate();

        public void Run() => Migrate();
    }

    public class CreateBuilder
    {
        private readonly IUmbracoDatabase _database;

        public CreateBuilder(IUmbracoDatabase database) => _database = database;

        public CreateTableBuilder Table<T>() => new(_database, typeof(T));
    }

    /// <summary>Creates a table from the class's NPoco and DatabaseAnnotations attributes.</summary>
    public class CreateTableBuilder
    {
        private readonly IUmbracoDatabase _database;
        private readonly Type _type;

        public CreateTableBuilder(IUmbracoDatabase database, Type type)
        {
            _database = database;
            _type = type;
        }

        public void Do()
        {
            var columns = _type.GetProperties()
                .Where(property => property.GetCustomAttribute<ColumnAttribute>() != null)
                .Select(ColumnDefinition);
            _database.Execute(
                $"CREATE TABLE \"{_type.GetCustomAttribute<TableNameAttribute>()!.Value}\" ({string.Join(", ", columns)})");
        }

        /// <summary>
        /// SpecialDbType and IdentitySeed are ignored, and types map only to INTEGER, REAL or TEXT.
        /// Umbraco's builder honours both attributes for each database.
        /// </summary>
        private static string ColumnDefinition(PropertyInfo property)
        {
            var name = property.GetCustomAttribute<ColumnAttribute>()!.Name ?? property.Name;
            if (property.GetCustomAttribute<PrimaryKeyColumnAttribute>() is { } primaryKey)
            {
                return $"\"{name}\" INTEGER NOT NULL PRIMARY KEY{(primaryKey.AutoIncrement ? " AUTOINCREMENT" : "")}";
            }

            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            var sqlType = Type.GetTypeCode(type) switch
            {
                TypeCode.Boolean or TypeCode.Byte or TypeCode.Int16 or TypeCode.Int32 or TypeCode.Int64 => "INTEGER",
                TypeCode.Single or TypeCode.Double or TypeCode.Decimal => "REAL",
                _ => "TEXT"
            };
            var nullable = property.GetCustomAttribute<NullSettingAttribute>()?.NullSetting == NullSettings.Null;
            return $"\"{name}\" {sqlType} {(nullable ? "NULL" : "NOT NULL")}";
        }
    }

    public class MigrationPlanExecutor : IMigrationPlanExecutor
    {
        private readonly IScopeProvider _scopeProvider;
        private readonly ILoggerFactory _loggerFactory;

        public MigrationPlanExecutor(IScopeProvider scopeProvider, ILoggerFactory loggerFactory)
        {
            _scopeProvider = scopeProvider;
            _loggerFactory = loggerFactory;
        }

        public string Execute(MigrationPlan plan, string fromState)
        {
            using var scope = _scopeProvider.CreateScope();
            var context = new MigrationContext(scope.Database, _loggerFactory.CreateLogger(plan.Name));
            var state = fromState;
            while (plan.Transitions.TryGetValue(state, out var transition))
            {
                ((MigrationBase)Activator.CreateInstance(transition.MigrationType, context)!).Run();
                state = transition.TargetState;
            }

            scope.Complete();
            return state;
        }
    }
}

namespace Umbraco.Cms.Infrastructure.Migrations.Upgrade
{
    public class Upgrader
    {
        public Upgrader(MigrationPlan plan) => Plan = plan;

        public MigrationPlan Plan { get; }

        /// <summary>Runs the steps after the state stored under the plan's name and stores the new state.</summary>
        public void Execute(IMigrationPlanExecutor migrationPlanExecutor, IScopeProvider scopeProvider,
            IKeyValueService keyValueService)
        {
            using var scope = scopeProvider.CreateScope();
            var finalState = migrationPlanExecutor.Execute(Plan, keyValueService.GetValue(Plan.Name) ?? string.Empty);
            keyValueService.SetValue(Plan.Name, finalState);
            scope.Complete();
        }
    }
}
