// Stands in for the host's data layer (Nop.Data) on one SQLite file instead of SQL Server.
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using Nop.Core;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }

        Task<TEntity> GetByIdAsync(int? id);
    }

    /// <summary>
    /// Reads the entity's table through the request's connection, so that queries over several
    /// repositories join in one.
    /// </summary>
    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly DataConnection _dataConnection;

        public EntityRepository(DataConnection dataConnection)
        {
            _dataConnection = dataConnection;
        }

        public IQueryable<TEntity> Table => _dataConnection.GetTable<TEntity>();

        public Task<TEntity> GetByIdAsync(int? id)
        {
            return Table.FirstOrDefaultAsync(entity => entity.Id == id);
        }
    }

    public interface INopDataProvider
    {
        Task<IList<T>> QueryAsync<T>(string sql, params DataParameter[] parameters);

        Task<int> ExecuteNonQueryAsync(string sql, params DataParameter[] dataParameters);
    }

    /// <summary>
    /// Runs raw SQL on SQLite. Only the two T-SQL forms that SQLite lacks are turned into its own:
    /// the IF NOT EXISTS guard on INFORMATION_SCHEMA.TABLES and an int identity(1,1) primary key.
    /// </summary>
    public class SqliteDataProvider : INopDataProvider
    {
        private static readonly Regex _tableGuard = new(@"^\s*IF\s+NOT\s+EXISTS\s*\(\s*SELECT\s+\*\s+FROM\s+INFORMATION_SCHEMA\.TABLES\s+WHERE\s+TABLE_NAME\s*=\s*N?'([^']+)'\s*\)\s*BEGIN(.*)END\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex _identity = new(@"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)\s+primary\s+key", RegexOptions.IgnoreCase);
        private readonly DataOptions _dataOptions;

        public SqliteDataProvider(DataOptions dataOptions)
        {
            _dataOptions = dataOptions;
        }

        public async Task<IList<T>> QueryAsync<T>(string sql, params DataParameter[] parameters)
        {
            using var dataConnection = new DataConnection(_dataOptions);
            return await dataConnection.QueryToListAsync<T>(sql, parameters);
        }

        public async Task<int> ExecuteNonQueryAsync(string sql, params DataParameter[] dataParameters)
        {
            using var dataConnection = new DataConnection(_dataOptions);
            sql = _identity.Replace(sql, "integer primary key autoincrement");
            var guard = _tableGuard.Match(sql);
            if (guard.Success)
            {
                var tables = await dataConnection.ExecuteAsync<long>("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name", new DataParameter("name", guard.Groups[1].Value));
                if (tables > 0)
                    return 0;
                sql = guard.Groups[2].Value;
            }
            return await dataConnection.ExecuteAsync(sql, dataParameters);
        }
    }
}
