// Stand-in for the SqlSugar ORM: clients, connections (one in-memory database per ConfigId), filters, AOP, transactions.
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace SqlSugar;

public class ConnectionConfig
{
    public object ConfigId { get; set; }
    public DbType DbType { get; set; }
    public string ConnectionString { get; set; }
    public bool IsAutoCloseConnection { get; set; }
    public List<SlaveConnectionConfig> SlaveConnectionConfigs { get; set; }
}

public class SlaveConnectionConfig
{
    public int HitRate { get; set; } = 1;
    public string ConnectionString { get; set; }
}

public interface ISqlSugarClient
{
    ConnectionConfig CurrentConnectionConfig { get; }
    QueryFilterProvider QueryFilter { get; }
    AopProvider Aop { get; }
    CodeFirstProvider CodeFirst { get; }
    /// <summary>The scope owning this connection.</summary>
    ITenant AsTenant();
    ISugarQueryable<T> Queryable<T>();
    IInsertable<T> Insertable<T>(T entity);
    IInsertable<T> Insertable<T>(List<T> entities);
    IUpdateable<T> Updateable<T>(T entity);
    IUpdateable<T> Updateable<T>();
    IDeleteable<T> Deleteable<T>();
    IDeleteable<T> Deleteable<T>(T entity);
}

public interface ITenant
{
    SqlSugarScopeProvider GetConnectionScope(object configId);
    bool IsAnyConnection(object configId);
    void AddConnection(ConnectionConfig connection);
    void RemoveConnection(object configId);
    /// <summary>A transaction over every database of the scope: RollbackTran restores them as they were at BeginTran.</summary>
    void BeginTran();
    void CommitTran();
    void RollbackTran();
}

/// <summary>The connections of one scope; databases outlive RemoveConnection so a re-added ConfigId finds its data.</summary>
internal sealed class Hub
{
    private readonly ConcurrentDictionary<string, Conn> _conns = new();
    private readonly ConcurrentDictionary<string, Database> _stores = new();
    private readonly Action<SqlSugarClient> _configure;
    public Conn Default;
    public SqlSugarScope Root;

    public Hub(IEnumerable<ConnectionConfig> configs, Action<SqlSugarClient> configure)
    {
        _configure = configure;
        foreach (var c in configs) Default ??= Add(c);
        Default ??= Add(new ConnectionConfig { ConfigId = "0" });
    }

    private static string Key(object id) => id?.ToString() ?? "0";

    public Conn Add(ConnectionConfig config)
    {
        lock (_conns)
        {
            if (_conns.TryGetValue(Key(config.ConfigId), out var old)) return old;
            var conn = new Conn(this, config, _stores.GetOrAdd(Key(config.ConfigId), _ => new Database()));
            _conns[Key(config.ConfigId)] = conn;
            _configure?.Invoke(new SqlSugarClient(conn));
            return conn;
        }
    }

    public bool Has(object id) => _conns.ContainsKey(Key(id));
    public void Remove(object id) => _conns.TryRemove(Key(id), out _);
    public Conn Get(object id) => _conns.TryGetValue(Key(id), out var c) ? c : throw new SqlSugarException($"No connection with ConfigId {id}");
    public Database[] Databases => _conns.Values.Select(c => c.Db).Distinct().ToArray();
}

internal sealed class Conn(Hub hub, ConnectionConfig config, Database db)
{
    public readonly Hub Hub = hub;
    public readonly ConnectionConfig Config = config;
    public readonly Database Db = db;
    public readonly QueryFilterProvider Filters = new();
    public readonly AopProvider Aop = new();
    public SqlSugarScopeProvider Scope;

    public void Log(string text) => Aop.OnLogExecuting?.Invoke($"/* {Config.ConfigId} */ {text}", Array.Empty<SugarParameter>());

    /// <summary>Runs the before-write hook for every column of an entity.</summary>
    public void Executing(object entity, DataFilterType type)
    {
        var hook = Aop.DataExecuting;
        if (hook == null || entity == null) return;
        foreach (var c in EntityInfo.Get(entity.GetType()).Columns)
            hook(c.Get(entity), new DataFilterModel { OperationType = type, Entity = entity, Column = c });
    }
}

/// <summary>A client bound to one ConfigId; its tenant side (ITenant) reaches every connection of the scope.</summary>
public class SqlSugarClient : ISqlSugarClient, ITenant
{
    internal readonly Conn Conn;
    internal SqlSugarClient(Conn conn) => Conn = conn;

    public ConnectionConfig CurrentConnectionConfig => Conn.Config;
    public QueryFilterProvider QueryFilter => Conn.Filters;
    public AopProvider Aop => Conn.Aop;
    public CodeFirstProvider CodeFirst => new(Conn.Db);
    public ITenant AsTenant() => Conn.Hub.Root;

    public ISugarQueryable<T> Queryable<T>() => new Q<T>(new QueryCore(Conn, typeof(T)));
    public IInsertable<T> Insertable<T>(T entity) => new Insertable<T>(Conn, new List<T> { entity });
    public IInsertable<T> Insertable<T>(List<T> entities) => new Insertable<T>(Conn, entities);
    public IUpdateable<T> Updateable<T>(T entity) => new Updateable<T>(Conn, new List<T> { entity });
    public IUpdateable<T> Updateable<T>() => new Updateable<T>(Conn, new List<T>());
    public IDeleteable<T> Deleteable<T>() => new Deleteable<T>(Conn, null);
    public IDeleteable<T> Deleteable<T>(T entity) => new Deleteable<T>(Conn, new List<T> { entity });

    public void BeginTran() { foreach (var d in Conn.Hub.Databases) d.Begin(); }
    public void CommitTran() { foreach (var d in Conn.Hub.Databases) d.Commit(); }
    public void RollbackTran() { foreach (var d in Conn.Hub.Databases) d.Rollback(); }

    public SqlSugarScopeProvider GetConnectionScope(object configId)
    {
        var conn = Conn.Hub.Get(configId);
        return conn.Scope ??= new SqlSugarScopeProvider(conn);
    }

    public bool IsAnyConnection(object configId) => Conn.Hub.Has(configId);
    public void AddConnection(ConnectionConfig connection) => Conn.Hub.Add(connection);
    public void RemoveConnection(object configId) => Conn.Hub.Remove(configId);
}

/// <summary>The client of one ConfigId handed out by <see cref="ITenant.GetConnectionScope"/>.</summary>
public class SqlSugarScopeProvider : SqlSugarClient
{
    internal SqlSugarScopeProvider(Conn conn) : base(conn) { }
}

/// <summary>The root client: the first configuration is the default connection; <paramref name="configAction"/> runs for each connection's client when it is added.</summary>
public class SqlSugarScope : SqlSugarClient
{
    public SqlSugarScope(List<ConnectionConfig> configs, Action<SqlSugarClient> configAction) : base(new Hub(configs, configAction).Default) => Conn.Hub.Root = this;
}

public class CodeFirstProvider
{
    private readonly Database _db;
    internal CodeFirstProvider(Database db) => _db = db;

    /// <summary>Creates the (empty) tables of the given entity types.</summary>
    public void InitTables(params Type[] entityTypes)
    {
        foreach (var t in entityTypes) _db.Table(t);
    }
}

public class QueryFilterProvider
{
    private readonly List<(Type Type, Func<object, bool> Test)> _filters = new();

    /// <summary>Adds a filter applied to queries (main and joined tables, includes) over T and every type assignable to T, until ClearFilter.</summary>
    public QueryFilterProvider AddTableFilter<T>(Expression<Func<T, bool>> expression)
    {
        var test = Lambdas.Bind1<bool>(expression);
        lock (_filters) _filters.Add((typeof(T), test));
        return this;
    }

    internal Func<object, bool>[] For(Type entity)
    {
        lock (_filters) return _filters.Where(f => f.Type.IsAssignableFrom(entity)).Select(f => f.Test).ToArray();
    }
}

public class AopProvider
{
    /// <summary>Called before an entity is written, once per column: (old value, column context).</summary>
    public Action<object, DataFilterModel> DataExecuting { get; set; }

    /// <summary>Called for every executed operation with a short description of it.</summary>
    public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
}

public class SugarParameter
{
    public string ParameterName { get; set; }
    public object Value { get; set; }
}

public enum DataFilterType { UpdateByObject = 0, InsertByObject = 1 }

public class DataFilterModel
{
    internal Column Column;
    internal object Entity;
    public DataFilterType OperationType { get; init; }
    public string PropertyName => Column.Name;

    /// <summary>Sets this column on the entity being written.</summary>
    public void SetValue(object value) => Column.Set(Entity, Values.To(value, Column.Prop.PropertyType));
}
