// Stand-in for the SqlSugar ORM, which the package registry does not serve: only the members that
// SysaLix.Authority calls, with the work handed on to linq2db (MySQL through MySqlConnector).
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;
using LinqToDB.Metadata;

namespace SqlSugar
{
    public enum DbType { SqlServer, MySql, Oracle, Sqlite, PostgreSQL }

    public enum InitKeyType { Attribute }

    public enum OrderByType { Asc, Desc }

    public class PageModel
    {
        public int PageIndex { get; set; } = 1;

        public int PageSize { get; set; } = 20;

        public int TotalCount { get; set; }
    }

    public class EntityColumnInfo
    {
        public PropertyInfo PropertyInfo { get; set; }

        public bool IsPrimarykey { get; set; }

        public bool IsIdentity { get; set; }

        public bool IsNullable { get; set; }

        public int Length { get; set; }
    }

    public class ConfigureExternalServices
    {
        public Action<PropertyInfo, EntityColumnInfo> EntityService { get; set; }
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }

        public DbType DbType { get; set; }

        public InitKeyType InitKeyType { get; set; }

        public bool IsAutoCloseConnection { get; set; }

        public ConfigureExternalServices ConfigureExternalServices { get; set; }
    }

    public class SqlSugarException : Exception
    {
        public SqlSugarException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public string Sql { get; set; }

        public object Parametres { get; set; }
    }

    public class AopProvider
    {
        public Action<SqlSugarException> OnError { get; set; }
    }

    public class SqlSugarClient : IDisposable
    {
        private readonly ConnectionConfig _config;
        private DataContext _context;
        private DataContextTransaction _transaction;

        public SqlSugarClient(ConnectionConfig config)
        {
            _config = config;
            Ado = new AdoProvider(this);
            CodeFirst = new CodeFirstProvider(this);
        }

        public AopProvider Aop { get; } = new AopProvider();

        public AdoProvider Ado { get; }

        public CodeFirstProvider CodeFirst { get; }

        internal int StringDefaultLength { get; set; }

        internal EntityMapping Mapping => EntityMapping.For(_config.ConfigureExternalServices?.EntityService, StringDefaultLength);

        /// <summary>
        /// Made on first use, so a string length set before it reaches the mapping. linq2db's
        /// DataContext closes the connection after each command unless a transaction is open.
        /// </summary>
        internal DataContext Context
        {
            get
            {
                if (_context == null)
                {
                    _context = new DataContext(new DataOptions()
                        .UseConnectionString(GetProviderName(_config.DbType), _config.ConnectionString)
                        .UseMappingSchema(Mapping.Schema)
                        .UseTracing(TraceLevel.Error, OnTrace));
                    if (!_config.IsAutoCloseConnection)
                    {
                        _context.SetKeepConnectionAlive(true);
                    }
                }
                return _context;
            }
        }

        /// <summary>
        /// Returns linq2db's plain IQueryable, so SqlSugar's ISugarQueryable members, such as
        /// ToPageList, are not available.
        /// </summary>
        public IQueryable<T> Queryable<T>() where T : class => Context.GetTable<T>();

        public InsertableProvider<T> Insertable<T>(T item) where T : class => new InsertableProvider<T>(this, item);

        public void CommitTran()
        {
            _transaction?.CommitTransaction();
            EndTran();
        }

        public void RollbackTran()
        {
            _transaction?.RollbackTransaction();
            EndTran();
        }

        internal void BeginTran()
        {
            _transaction ??= Context.BeginTransaction();
        }

        private void EndTran()
        {
            _transaction?.Dispose();
            _transaction = null;
        }

        private static string GetProviderName(DbType dbType) => dbType switch
        {
            DbType.MySql => ProviderName.MySql,
            DbType.Oracle => ProviderName.Oracle,
            DbType.Sqlite => ProviderName.SQLite,
            DbType.PostgreSQL => ProviderName.PostgreSQL,
            _ => ProviderName.SqlServer,
        };

        private void OnTrace(TraceInfo info)
        {
            if (info.TraceInfoStep != TraceInfoStep.Error || Aop.OnError == null)
            {
                return;
            }
            var parameters = info.Command?.Parameters.Cast<DbParameter>().Select(x => $"{x.ParameterName}={x.Value}");
            Aop.OnError(new SqlSugarException(info.Exception?.Message, info.Exception)
            {
                Sql = info.SqlText,
                Parametres = parameters == null ? string.Empty : string.Join(", ", parameters)
            });
        }

        public void Dispose()
        {
            EndTran();
            _context?.Dispose();
        }
    }

    public class AdoProvider
    {
        private readonly SqlSugarClient _client;

        internal AdoProvider(SqlSugarClient client)
        {
            _client = client;
        }

        public void BeginTran() => _client.BeginTran();

        public void CommitTran() => _client.CommitTran();

        public void RollbackTran() => _client.RollbackTran();

        public int ExecuteCommand(string sql) => _client.Context.Execute(sql);
    }

    public class CodeFirstProvider
    {
        private static readonly MethodInfo CreateTable = typeof(DataExtensions).GetMethods()
            .Single(x => x.Name == nameof(DataExtensions.CreateTable) && x.GetParameters().Last().ParameterType == typeof(CreateTableOptions));

        private readonly SqlSugarClient _client;

        internal CodeFirstProvider(SqlSugarClient client)
        {
            _client = client;
        }

        public CodeFirstProvider SetStringDefaultLength(int length)
        {
            _client.StringDefaultLength = length;
            return this;
        }

        /// <summary>
        /// Creates the tables that do not exist yet, named after their classes.
        /// </summary>
        public void InitTables(params Type[] types)
        {
            foreach (var type in types)
            {
                // A table that already exists is left untouched. SqlSugar's InitTables also adds
                // the columns such a table lacks.
                CreateTable.MakeGenericMethod(type).Invoke(null, new object[] { _client.Context, new CreateTableOptions(TableOptions: TableOptions.CreateIfNotExists) });
            }
        }
    }

    public class InsertableProvider<T> where T : class
    {
        private readonly SqlSugarClient _client;
        private readonly T _item;

        internal InsertableProvider(SqlSugarClient client, T item)
        {
            _client = client;
            _item = item;
        }

        /// <summary>
        /// Inserts the item and writes the generated identity back into it.
        /// </summary>
        public T ExecuteReturnEntity()
        {
            var identity = _client.Mapping.Columns(typeof(T)).FirstOrDefault(x => x.IsIdentity);
            if (identity == null)
            {
                _client.Context.Insert(_item);
                return _item;
            }
            var id = _client.Context.InsertWithIdentity(_item);
            identity.PropertyInfo.SetValue(_item, Convert.ChangeType(id, identity.PropertyInfo.PropertyType));
            return _item;
        }
    }

    public static class QueryableExtensions
    {
        public static IQueryable<T> OrderByIF<T>(this IQueryable<T> query, bool isOrderBy, Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            if (!isOrderBy)
            {
                return query;
            }
            return type == OrderByType.Asc ? query.OrderBy(expression) : query.OrderByDescending(expression);
        }
    }

    /// <summary>
    /// linq2db metadata from the EntityService callback: a column for each public read/write
    /// property; the table keeps linq2db's default name, the class name.
    /// </summary>
    internal sealed class EntityMapping : IMetadataReader
    {
        private static readonly ConcurrentDictionary<(Action<PropertyInfo, EntityColumnInfo>, int), EntityMapping> All = new();

        private readonly ConcurrentDictionary<Type, EntityColumnInfo[]> _columns = new();
        private readonly Action<PropertyInfo, EntityColumnInfo> _entityService;
        private readonly int _stringDefaultLength;
        private readonly string _objectId;

        private EntityMapping(Action<PropertyInfo, EntityColumnInfo> entityService, int stringDefaultLength)
        {
            _entityService = entityService;
            _stringDefaultLength = stringDefaultLength;
            _objectId = $".{nameof(EntityMapping)}.{Guid.NewGuid():N}.";
            Schema = new MappingSchema();
            Schema.AddMetadataReader(this);
        }

        public MappingSchema Schema { get; }

        public static EntityMapping For(Action<PropertyInfo, EntityColumnInfo> entityService, int stringDefaultLength)
        {
            return All.GetOrAdd((entityService, stringDefaultLength), x => new EntityMapping(x.Item1, x.Item2));
        }

        public EntityColumnInfo[] Columns(Type type)
        {
            return _columns.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.GetGetMethod() != null && x.GetSetMethod() != null && x.GetIndexParameters().Length == 0)
                .Select(x =>
                {
                    var column = new EntityColumnInfo { PropertyInfo = x };
                    _entityService?.Invoke(x, column);
                    return column;
                }).ToArray());
        }

        public MappingAttribute[] GetAttributes(Type type) => Array.Empty<MappingAttribute>();

        public MappingAttribute[] GetAttributes(Type type, MemberInfo memberInfo)
        {
            if (memberInfo is not PropertyInfo)
            {
                return Array.Empty<MappingAttribute>();
            }
            var column = Columns(type).FirstOrDefault(x => x.PropertyInfo.Name == memberInfo.Name);
            if (column == null)
            {
                return new MappingAttribute[] { new NotColumnAttribute() };
            }
            var attribute = new ColumnAttribute { IsPrimaryKey = column.IsPrimarykey, IsIdentity = column.IsIdentity, CanBeNull = column.IsNullable };
            var length = column.Length > 0 ? column.Length : _stringDefaultLength;
            if (column.PropertyInfo.PropertyType == typeof(string) && length > 0)
            {
                attribute.Length = length;
            }
            return new MappingAttribute[] { attribute };
        }

        public MemberInfo[] GetDynamicColumns(Type type) => Array.Empty<MemberInfo>();

        public string GetObjectID() => _objectId;
    }
}
