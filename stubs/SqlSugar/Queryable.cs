// Stand-in for the SqlSugar ORM: queries evaluated in memory over copies of the stored rows.
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar;

/// <summary>
/// Only part of SqlSugar's ISugarQueryable members are declared here.
/// </summary>
public interface ISugarQueryable<T>
{
    ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);
    ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression);
    ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc);
    /// <summary>Orders by property names, e.g. "Name desc, Id".</summary>
    ISugarQueryable<T> OrderBy(string orderByFields);
    ISugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression);
    ISugarQueryable<T> Distinct();
    ISugarQueryable<T> ClearFilter();
    ISugarQueryable<T> IgnoreColumns(Expression<Func<T, object>> columns);
    /// <summary>
    /// This stub loads only OneToOne navigations, through the property's [Navigate] key, and only
    /// the first member named; any other property throws. SqlSugar also includes one-to-many and
    /// many-to-many navigations and nested levels.
    /// </summary>
    ISugarQueryable<T> Includes<TReturn>(Expression<Func<T, TReturn>> include);
    ISugarQueryable<T> Mapper(Action<T, MapperCache<T>> mapper);
    ISugarQueryable<T, T2> LeftJoin<T2>(Expression<Func<T, T2, bool>> joinExpression);
    ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression);
    /// <summary>Maps each row to TResult by property name.</summary>
    ISugarQueryable<TResult> Select<TResult>();
    Task<T> FirstAsync(CancellationToken token = default);
    Task<T> FirstAsync(Expression<Func<T, bool>> expression, CancellationToken token = default);
    bool Any();
    Task<bool> AnyAsync(Expression<Func<T, bool>> expression, CancellationToken token = default);
    List<T> ToList();
    Task<List<T>> ToListAsync(CancellationToken token = default);
    /// <summary>One page (1-based) and the total number of rows.</summary>
    List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber);
    /// <summary>Builds the tree under <paramref name="rootValue"/>; with <paramref name="childListIds"/> only those nodes and their ancestors.</summary>
    Task<List<T>> ToTreeAsync(Expression<Func<T, IEnumerable<object>>> childListExpression, Expression<Func<T, object>> parentIdExpression, object rootValue, object[] childListIds = null);
    /// <summary>The node with that key and all its descendants.</summary>
    Task<List<T>> ToChildListAsync(Expression<Func<T, object>> parentIdExpression, object primaryKeyValue, bool isContainOneself = true);
    Task ForEachAsync(Action<T> action, int singleMaxReads = 300, CancellationTokenSource cancellationTokenSource = null);
}

public interface ISugarQueryable<T, T2>
{
    ISugarQueryable<T, T2, T3> LeftJoin<T3>(Expression<Func<T, T2, T3, bool>> joinExpression);
    ISugarQueryable<T, T2> Where(Expression<Func<T, bool>> expression);
    ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression);
    ISugarQueryable<T, T2> WhereIF(bool isWhere, Expression<Func<T, T2, bool>> expression);
    ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression);
}

public interface ISugarQueryable<T, T2, T3>
{
    ISugarQueryable<T, T2, T3, T4> LeftJoin<T4>(Expression<Func<T, T2, T3, T4, bool>> joinExpression);
    ISugarQueryable<T, T2, T3> Where(Expression<Func<T, bool>> expression);
    ISugarQueryable<T, T2, T3> Where(Expression<Func<T, T2, T3, bool>> expression);
    ISugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, bool>> expression);
    ISugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, T2, bool>> expression);
    ISugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, T2, T3, bool>> expression);
    ISugarQueryable<T, T2, T3> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc);
    ISugarQueryable<T, T2, T3> ClearFilter();
    ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, TResult>> expression);
}

public interface ISugarQueryable<T, T2, T3, T4>
{
    ISugarQueryable<T, T2, T3, T4> Where(Expression<Func<T, bool>> expression);
    ISugarQueryable<T, T2, T3, T4> WhereIF(bool isWhere, Expression<Func<T, bool>> expression);
    ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, T4, TResult>> expression);
}

/// <summary>Per-query cache of <see cref="ISugarQueryable{T}.Mapper"/>: each Get runs once over the whole result list.</summary>
public class MapperCache<T>
{
    private readonly List<T> _list;
    private readonly Dictionary<MethodInfo, object> _values = new();
    internal MapperCache(List<T> list) => _list = list;

    public TResult Get<TResult>(Func<List<T>, TResult> action)
    {
        if (!_values.TryGetValue(action.Method, out var v)) _values[action.Method] = v = action(_list);
        return (TResult)v;
    }
}

/// <summary>The state of one query: joined tables, conditions, order; evaluated when a result is asked for.</summary>
internal sealed class QueryCore
{
    public readonly Conn Conn;
    private readonly List<Type> _types = new();
    private readonly List<LambdaExpression> _ons = new();
    private readonly Func<IEnumerable<object>> _source;
    private readonly List<LambdaExpression> _wheres = new();
    private readonly List<(Func<object[], object> Key, bool Desc)> _orders = new();
    private readonly List<PropertyInfo> _includes = new();
    private readonly HashSet<string> _ignored = new(StringComparer.OrdinalIgnoreCase);
    private bool _noFilter, _distinct;
    public Delegate Mapper;

    public QueryCore(Conn conn, Type type, Func<IEnumerable<object>> source = null)
    {
        Conn = conn;
        _types.Add(type);
        _source = source;
    }

    public Type Main => _types[0];
    public void Join(Type type, LambdaExpression on) { _types.Add(type); _ons.Add(on); }
    public void Where(LambdaExpression e) => _wheres.Add(e);
    public void NoFilter() => _noFilter = true;
    public void Distinct() => _distinct = true;
    public void Ignore(LambdaExpression e) => _ignored.UnionWith(Lambdas.Members(e));
    public void Include(LambdaExpression e) => _includes.Add(Prop(Main, Lambdas.Members(e)[0]));

    public void OrderBy(LambdaExpression e, bool desc)
    {
        foreach (var k in Lambdas.Keys(e)) _orders.Add((Lambdas.Bind<object>(e, k), desc));
    }

    /// <summary>
    /// Each comma-separated part is read here as a property name of the main type, with an optional
    /// asc or desc after it and any table prefix, brackets or quotes dropped; an unknown name
    /// throws. SqlSugar puts the text into the SQL instead, so function calls or other SQL
    /// expressions work there but fail here.
    /// </summary>
    public void OrderBy(string fields)
    {
        foreach (var part in fields.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var name = words[0].Split('.').Last().Trim('[', ']', '"', '`');
            var desc = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
            var get = EntityInfo.Getter(Prop(Main, name));
            _orders.Add((r => get(r[0]), desc));
        }
    }

    public QueryCore Project(Func<object[], object> selector, Type type) => new(Conn, type, () => Rows().Select(selector));

    public static PropertyInfo Prop(Type type, string name) => TryProp(type, name) ?? throw new SqlSugarException($"{type.Name} has no property {name}");

    public static PropertyInfo TryProp(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.IgnoreCase);
            if (p != null) return p;
        }
        return null;
    }

    /// <summary>Rows of a table as fresh objects, passed through the query filters unless cleared.</summary>
    private List<object> Load(Type type, ICollection<string> skip)
    {
        var info = EntityInfo.Get(type);
        var filters = _noFilter ? Array.Empty<Func<object, bool>>() : Conn.Filters.For(type);
        return Conn.Db.Table(type).Read().Select(r => info.Materialize(r, skip)).Where(o => filters.All(f => f(o))).ToList();
    }

    private List<object[]> Rows()
    {
        // The log gets only a short note of the tables read, with no parameters, not the SQL
        // statement SqlSugar logs.
        if (_source == null) Conn.Log($"SELECT FROM {string.Join(" LEFT JOIN ", _types.Select(t => EntityInfo.Get(t).TableName))}");
        var main = _source != null ? _source().ToList() : Load(Main, _ignored);
        foreach (var nav in _includes) LoadNavigation(main, nav);
        IEnumerable<object[]> rows = main.Select(o => new[] { o });
        for (var i = 1; i < _types.Count; i++)
        {
            var candidates = Load(_types[i], null);
            var on = Lambdas.Bind<bool>(_ons[i - 1]);
            var info = EntityInfo.Get(_types[i]);
            // Each left join runs the ON lambda over every pairing in memory. A row with no match
            // is paired with an empty entity, so later lambdas read default member values where
            // SqlSugar's SQL would give NULL columns.
            rows = rows.SelectMany(r =>
            {
                var hits = candidates.Select(c => r.Append(c).ToArray()).Where(on).ToList();
                if (hits.Count == 0) hits.Add(r.Append(info.Empty()).ToArray());
                return hits;
            }).ToList();
        }
        // Conditions are compiled lambdas run over the loaded rows, so any .NET call works in
        // them, and member access on null gives the default value. SqlSugar translates them to SQL
        // and throws on calls it cannot translate.
        foreach (var w in _wheres) rows = rows.Where(Lambdas.Bind<bool>(w));
        var list = rows.ToList();
        if (_orders.Count == 0) return list;
        return list.Select(r => (Row: r, Keys: _orders.Select(o => o.Key(r)).ToArray()))
            .OrderBy(x => x.Keys, Comparer<object[]>.Create((a, b) =>
            {
                for (var i = 0; i < a.Length; i++)
                {
                    var c = Values.Compare(a[i], b[i]);
                    if (c != 0) return _orders[i].Desc ? -c : c;
                }
                return 0;
            })).Select(x => x.Row).ToList();
    }

    /// <summary>Loads a [Navigate(OneToOne, fk)] property: the row of the other table whose key equals fk; null when none.</summary>
    private void LoadNavigation(List<object> items, PropertyInfo nav)
    {
        var attr = nav.GetCustomAttribute<Navigate>() ?? throw new SqlSugarException($"{nav.Name} has no [Navigate]");
        var fk = EntityInfo.Getter(Prop(Main, attr.Name));
        var key = EntityInfo.Get(nav.PropertyType).Key ?? throw new SqlSugarException($"{nav.PropertyType.Name} has no primary key");
        var others = Load(nav.PropertyType, null);
        foreach (var item in items)
        {
            var v = fk(item);
            nav.SetValue(item, others.FirstOrDefault(o => Values.Same(key.Get(o), v)));
        }
    }

    public List<object> Items()
    {
        var items = Rows().Select(r => r[0]);
        if (_distinct) items = items.DistinctBy(DistinctKey);
        return items.ToList();
    }

    private static object DistinctKey(object o)
    {
        if (o == null || o.GetType().GetMethod(nameof(Equals), new[] { typeof(object) }).DeclaringType != typeof(object)) return o;
        var info = EntityInfo.Get(o.GetType());
        // Entities without their own Equals are told apart here by the string form of every
        // column, after all rows are loaded. SqlSugar uses a SQL DISTINCT over the selected
        // columns instead.
        return string.Join("\u0001", info.Columns.Select(c => Convert.ToString(c.Get(o))));
    }
}

/// <summary>Shared members of the queryables: result methods over the main item type.</summary>
internal class Q<T> : ISugarQueryable<T>
{
    internal readonly QueryCore C;
    public Q(QueryCore core) => C = core;

    public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression) { C.Where(expression); return this; }
    public ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) => isWhere ? Where(expression) : this;
    public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc) { C.OrderBy(expression, type == OrderByType.Desc); return this; }
    public ISugarQueryable<T> OrderBy(string orderByFields) { C.OrderBy(orderByFields); return this; }
    public ISugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression) => OrderBy(expression, OrderByType.Desc);
    public ISugarQueryable<T> Distinct() { C.Distinct(); return this; }
    public ISugarQueryable<T> ClearFilter() { C.NoFilter(); return this; }
    public ISugarQueryable<T> IgnoreColumns(Expression<Func<T, object>> columns) { C.Ignore(columns); return this; }
    public ISugarQueryable<T> Includes<TReturn>(Expression<Func<T, TReturn>> include) { C.Include(include); return this; }
    public ISugarQueryable<T> Mapper(Action<T, MapperCache<T>> mapper) { C.Mapper = mapper; return this; }
    public ISugarQueryable<T, T2> LeftJoin<T2>(Expression<Func<T, T2, bool>> joinExpression) { C.Join(typeof(T2), joinExpression); return new Q<T, T2>(C); }
    public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression) => new Q<TResult>(C.Project(Lambdas.Bind<object>(expression), typeof(TResult)));

    public ISugarQueryable<TResult> Select<TResult>()
    {
        var map = typeof(TResult).GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && EntityInfo.IsScalar(p.PropertyType))
            .Select(p => (Set: p, Get: QueryCore.TryProp(C.Main, p.Name)))
            .Where(x => x.Get != null && x.Get.CanRead && EntityInfo.IsScalar(x.Get.PropertyType)).ToArray();
        return new Q<TResult>(C.Project(r =>
        {
            var o = Activator.CreateInstance(typeof(TResult));
            foreach (var (set, get) in map) set.SetValue(o, Values.To(get.GetValue(r[0]), set.PropertyType));
            return o;
        }, typeof(TResult)));
    }

    private List<T> Run(Func<List<object>, IEnumerable<object>> shape = null)
    {
        var items = C.Items();
        var list = (shape == null ? items : shape(items)).Cast<T>().ToList();
        if (C.Mapper is Action<T, MapperCache<T>> mapper)
        {
            var cache = new MapperCache<T>(list);
            foreach (var item in list) mapper(item, cache);
        }
        return list;
    }

    /// <summary>
    /// The async methods here do all their work synchronously and return a completed task, unlike
    /// SqlSugar's asynchronous database calls.
    /// </summary>
    public Task<T> FirstAsync(CancellationToken token = default) => Task.FromResult(Run(l => l.Take(1)).FirstOrDefault());
    public Task<T> FirstAsync(Expression<Func<T, bool>> expression, CancellationToken token = default) => Where(expression).FirstAsync(token);
    public bool Any() => C.Items().Count > 0;
    public Task<bool> AnyAsync(Expression<Func<T, bool>> expression, CancellationToken token = default) => Task.FromResult(Where(expression).Any());
    public List<T> ToList() => Run();
    public Task<List<T>> ToListAsync(CancellationToken token = default) => Task.FromResult(ToList());

    public List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber)
    {
        var total = 0;
        var list = Run(l =>
        {
            total = l.Count;
            return l.Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize);
        });
        totalNumber = total;
        return list;
    }

    public Task<List<T>> ToTreeAsync(Expression<Func<T, IEnumerable<object>>> childListExpression, Expression<Func<T, object>> parentIdExpression, object rootValue, object[] childListIds = null)
    {
        var all = ToList();
        var key = EntityInfo.Get(typeof(T)).Key ?? throw new SqlSugarException($"{typeof(T).Name} has no primary key");
        var parent = Lambdas.Bind1<object>(parentIdExpression);
        if (childListIds != null)
        {
            var byId = all.ToDictionary(x => key.Get(x));
            var keep = new HashSet<object>();
            foreach (var id in childListIds)
                for (var cur = byId.GetValueOrDefault(Values.To(id, key.Prop.PropertyType)); cur != null && keep.Add(key.Get(cur));)
                    cur = byId.GetValueOrDefault(Values.To(parent(cur), key.Prop.PropertyType) ?? new object());
            all = all.Where(x => keep.Contains(key.Get(x))).ToList();
        }
        var children = QueryCore.Prop(typeof(T), Lambdas.Members(childListExpression)[0]);
        var element = children.PropertyType.IsArray ? children.PropertyType.GetElementType() : children.PropertyType.GetGenericArguments()[0];
        var byParent = all.ToLookup(x => Values.To(parent(x), key.Prop.PropertyType));
        foreach (var node in all.Where(x => byParent.Contains(key.Get(x))))
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (var child in byParent[key.Get(node)]) list.Add(child);
            children.SetValue(node, list);
        }
        return Task.FromResult(all.Where(x => Values.Same(parent(x), rootValue)).ToList());
    }

    public Task<List<T>> ToChildListAsync(Expression<Func<T, object>> parentIdExpression, object primaryKeyValue, bool isContainOneself = true)
    {
        var all = ToList();
        var key = EntityInfo.Get(typeof(T)).Key ?? throw new SqlSugarException($"{typeof(T).Name} has no primary key");
        var parent = Lambdas.Bind1<object>(parentIdExpression);
        var byParent = all.ToLookup(x => Values.To(parent(x), key.Prop.PropertyType));
        var start = Values.To(primaryKeyValue, key.Prop.PropertyType);
        var result = isContainOneself ? all.Where(x => Values.Same(key.Get(x), start)).ToList() : new List<T>();
        var seen = new HashSet<object> { start };
        var queue = new Queue<object>(new[] { start });
        while (queue.Count > 0)
            foreach (var child in byParent[queue.Dequeue()])
                if (seen.Add(key.Get(child)))
                {
                    result.Add(child);
                    queue.Enqueue(key.Get(child));
                }
        return Task.FromResult(result);
    }

    /// <summary>
    /// All rows are read at once and then handed out in chunks of singleMaxReads, whereas SqlSugar
    /// reads the table page by page. Cancellation is checked only before each chunk.
    /// </summary>
    public Task ForEachAsync(Action<T> action, int singleMaxReads = 300, CancellationTokenSource cancellationTokenSource = null)
    {
        foreach (var chunk in ToList().Chunk(Math.Max(singleMaxReads, 1)))
        {
            if (cancellationTokenSource?.IsCancellationRequested == true) break;
            foreach (var item in chunk) action(item);
        }
        return Task.CompletedTask;
    }
}

internal sealed class Q<T, T2>(QueryCore c) : ISugarQueryable<T, T2>
{
    public ISugarQueryable<T, T2, T3> LeftJoin<T3>(Expression<Func<T, T2, T3, bool>> joinExpression) { c.Join(typeof(T3), joinExpression); return new Q<T, T2, T3>(c); }
    public ISugarQueryable<T, T2> Where(Expression<Func<T, bool>> expression) { c.Where(expression); return this; }
    public ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression) { c.Where(expression); return this; }
    public ISugarQueryable<T, T2> WhereIF(bool isWhere, Expression<Func<T, T2, bool>> expression) { if (isWhere) c.Where(expression); return this; }
    public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression) => new Q<TResult>(c.Project(Lambdas.Bind<object>(expression), typeof(TResult)));
}

internal sealed class Q<T, T2, T3>(QueryCore c) : ISugarQueryable<T, T2, T3>
{
    public ISugarQueryable<T, T2, T3, T4> LeftJoin<T4>(Expression<Func<T, T2, T3, T4, bool>> joinExpression) { c.Join(typeof(T4), joinExpression); return new Q<T, T2, T3, T4>(c); }
    public ISugarQueryable<T, T2, T3> Where(Expression<Func<T, bool>> expression) { c.Where(expression); return this; }
    public ISugarQueryable<T, T2, T3> Where(Expression<Func<T, T2, T3, bool>> expression) { c.Where(expression); return this; }
    public ISugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) { if (isWhere) c.Where(expression); return this; }
    public ISugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, T2, bool>> expression) { if (isWhere) c.Where(expression); return this; }
    public ISugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, T2, T3, bool>> expression) { if (isWhere) c.Where(expression); return this; }
    public ISugarQueryable<T, T2, T3> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc) { c.OrderBy(expression, type == OrderByType.Desc); return this; }
    public ISugarQueryable<T, T2, T3> ClearFilter() { c.NoFilter(); return this; }
    public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, TResult>> expression) => new Q<TResult>(c.Project(Lambdas.Bind<object>(expression), typeof(TResult)));
}

internal sealed class Q<T, T2, T3, T4>(QueryCore c) : ISugarQueryable<T, T2, T3, T4>
{
    public ISugarQueryable<T, T2, T3, T4> Where(Expression<Func<T, bool>> expression) { c.Where(expression); return this; }
    public ISugarQueryable<T, T2, T3, T4> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) { if (isWhere) c.Where(expression); return this; }
    public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, T4, TResult>> expression) => new Q<TResult>(c.Project(Lambdas.Bind<object>(expression), typeof(TResult)));
}
