// Stand-in for Umbraco CMS (Umbraco.Cms.Infrastructure): the database as a unit of work, on the
// SQLite file of connection string "umbracoDbDSN". A scope created inside another one shares its
// connection and transaction, so no writer of the stand-in waits on a transaction it holds open.
using Microsoft.Data.Sqlite;
using NPoco;
using Umbraco.Cms.Infrastructure.Persistence;

namespace Umbraco.Cms.Infrastructure.Persistence
{
    public interface IUmbracoDatabase : IDatabase
    {
    }

    public class UmbracoDatabase : Database, IUmbracoDatabase
    {
        public UmbracoDatabase(string connectionString)
            : base(connectionString, NPoco.DatabaseType.SQLite, SqliteFactory.Instance)
        {
        }
    }
}

namespace Umbraco.Cms.Infrastructure.Scoping
{
    public interface IScope : IDisposable
    {
        IUmbracoDatabase Database { get; }

        /// <summary>Commits on dispose; a scope disposed without it rolls the whole unit back.</summary>
        void Complete();
    }

    public interface IScopeProvider
    {
        IScope CreateScope();
    }

    public class ScopeProvider : IScopeProvider
    {
        private readonly string _connectionString;
        private readonly AsyncLocal<Scope?> _ambient = new();

        public ScopeProvider(string connectionString) => _connectionString = connectionString;

        public IScope CreateScope()
        {
            var parent = _ambient.Value;
            var database = parent?.Database ?? new UmbracoDatabase(_connectionString);
            if (parent == null)
            {
                database.BeginTransaction();
            }

            return _ambient.Value = new Scope(this, parent, database);
        }

        private sealed class Scope : IScope
        {
            private readonly ScopeProvider _provider;
            private readonly Scope? _parent;
            private bool _completed;
            private bool _failed;

            public Scope(ScopeProvider provider, Scope? parent, IUmbracoDatabase database)
            {
                _provider = provider;
                _parent = parent;
                Database = database;
            }

            public IUmbracoDatabase Database { get; }

            public void Complete() => _completed = true;

            public void Dispose()
            {
                _provider._ambient.Value = _parent;
                if (_parent != null)
                {
                    _parent._failed |= _failed || !_completed;
                    return;
                }

                if (_completed && !_failed)
                {
                    Database.CompleteTransaction();
                }
                else
                {
                    Database.AbortTransaction();
                }

                Database.Dispose();
            }
        }
    }
}
