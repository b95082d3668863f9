// Stand-in for the SqlSugar ORM: insert, update and delete against the in-memory tables.
using System.Linq.Expressions;

namespace SqlSugar;

public interface IInsertable<T>
{
    int ExecuteCommand();
    Task<int> ExecuteCommandAsync(CancellationToken token = default);
}

public interface IUpdateable<T>
{
    /// <summary>Leaves out the columns whose value is null (and, if asked, those at their type's default).</summary>
    IUpdateable<T> IgnoreColumns(bool ignoreAllNullColumns, bool isOffIdentity = false, bool ignoreAllDefaultValue = false);
    IUpdateable<T> IgnoreColumns(Expression<Func<T, object>> columns);
    IUpdateable<T> IgnoreColumnsIF(bool isIgnore, Expression<Func<T, object>> columns);
    /// <summary>Writes only these columns.</summary>
    IUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns);
    /// <summary>`it => it.X == value` sets X.</summary>
    IUpdateable<T> SetColumns(Expression<Func<T, bool>> columns);
    /// <summary>`it => new T { X = value, ... }` sets the named columns.</summary>
    IUpdateable<T> SetColumns(Expression<Func<T, T>> columns);
    IUpdateable<T> Where(Expression<Func<T, bool>> expression);
    /// <summary>Runs on each entity before it is written.</summary>
    IUpdateable<T> ReSetValue(Action<T> setValueExpression);
    /// <summary>Rows matched (by primary key, or by Where).</summary>
    Task<int> ExecuteCommandAsync(CancellationToken token = default);
    Task<bool> ExecuteCommandHasChangeAsync(CancellationToken token = default);
}

public interface IDeleteable<T>
{
    IDeleteable<T> Where(Expression<Func<T, bool>> expression);
    Task<int> ExecuteCommandAsync(CancellationToken token = default);
}

internal sealed class Insertable<T>(Conn conn, List<T> items) : IInsertable<T>
{
    public int ExecuteCommand()
    {
        var info = EntityInfo.Get(typeof(T));
        foreach (var e in items) conn.Executing(e, DataFilterType.InsertByObject);
        var rows = items.Select(e => info.ToRow(e)).ToList();
        var table = conn.Db.Table(typeof(T));
        lock (table.Sync)
        {
            if (info.Key != null)
            {
                // Duplicate keys are caught here by comparing stored key values and raise
                // SqlSugarException, and a batch that fails this check adds none of its rows; real
                // SqlSugar leaves the check to the database, whose provider raises its own
                // exception.
                var keys = table.Rows.Select(r => r.GetValueOrDefault(info.Key.Name)).ToHashSet();
                foreach (var r in rows)
                    if (!keys.Add(r[info.Key.Name]))
                        throw new SqlSugarException($"Duplicate primary key {r[info.Key.Name]} in {info.TableName}");
            }
            table.Rows.AddRange(rows);
        }
        conn.Log($"INSERT INTO {info.TableName} ({rows.Count} rows)");
        return rows.Count;
    }

    /// <summary>
    /// The insert runs synchronously and a completed task is returned with the token never read,
    /// unlike SqlSugar, whose async command awaits the database round trip.
    /// </summary>
    public Task<int> ExecuteCommandAsync(CancellationToken token = default) => Task.FromResult(ExecuteCommand());
}

internal sealed class Updateable<T>(Conn conn, List<T> entities) : IUpdateable<T>
{
    private readonly EntityInfo _info = EntityInfo.Get(typeof(T));
    private readonly HashSet<string> _ignored = new(StringComparer.OrdinalIgnoreCase);
    private HashSet<string> _only;
    private bool _ignoreNull, _ignoreDefault;
    private readonly List<(Column Column, Func<object, object> Value)> _sets = new();
    private readonly List<Func<object, bool>> _wheres = new();
    private readonly List<Action<T>> _resets = new();

    public IUpdateable<T> IgnoreColumns(bool ignoreAllNullColumns, bool isOffIdentity = false, bool ignoreAllDefaultValue = false)
    {
        _ignoreNull = ignoreAllNullColumns;
        _ignoreDefault = ignoreAllDefaultValue;
        return this;
    }

    public IUpdateable<T> IgnoreColumns(Expression<Func<T, object>> columns) { _ignored.UnionWith(Lambdas.Members(columns)); return this; }
    public IUpdateable<T> IgnoreColumnsIF(bool isIgnore, Expression<Func<T, object>> columns) => isIgnore ? IgnoreColumns(columns) : this;
    public IUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns)
    {
        (_only ??= new(StringComparer.OrdinalIgnoreCase)).UnionWith(Lambdas.Members(columns));
        return this;
    }

    public IUpdateable<T> SetColumns(Expression<Func<T, bool>> columns)
    {
        if (columns.Body is not BinaryExpression { NodeType: ExpressionType.Equal } eq || Lambdas.Strip(eq.Left) is not MemberExpression m)
            throw new SqlSugarException($"SetColumns expects it => it.Column == value: {columns}");
        _sets.Add((_info.Find(m.Member.Name), Lambdas.Bind1<object>(columns, eq.Right)));
        return this;
    }

    public IUpdateable<T> SetColumns(Expression<Func<T, T>> columns)
    {
        if (columns.Body is not MemberInitExpression init) throw new SqlSugarException($"SetColumns expects it => new T {{ ... }}: {columns}");
        foreach (var b in init.Bindings.Cast<MemberAssignment>())
            _sets.Add((_info.Find(b.Member.Name), Lambdas.Bind1<object>(columns, b.Expression)));
        return this;
    }

    public IUpdateable<T> Where(Expression<Func<T, bool>> expression) { _wheres.Add(Lambdas.Bind1<bool>(expression)); return this; }
    public IUpdateable<T> ReSetValue(Action<T> setValueExpression) { _resets.Add(setValueExpression); return this; }

    public int ExecuteCommand()
    {
        foreach (var e in entities)
        {
            foreach (var reset in _resets) reset(e);
            conn.Executing(e, DataFilterType.UpdateByObject);
        }
        var cols = _info.Columns.Where(c => !c.IsKey && !c.OnlyIgnoreUpdate && !_ignored.Contains(c.Name) && (_only == null || _only.Contains(c.Name))).ToArray();
        var table = conn.Db.Table(typeof(T));
        var count = 0;
        lock (table.Sync)
        {
            for (var i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];
                object current = null;
                bool Matches() => _wheres.All(w => w(current ??= _info.Materialize(row)));
                Dictionary<string, object> next = null;
                if (entities.Count == 0)
                {
                    if (!Matches()) continue;
                    next = new(row, StringComparer.OrdinalIgnoreCase);
                    foreach (var (c, value) in _sets)
                        if (!c.IsKey && !c.OnlyIgnoreUpdate) next[c.Name] = Values.To(value(current ??= _info.Materialize(row)), c.Prop.PropertyType);
                }
                else
                {
                    var e = _wheres.Count > 0 ? (Matches() ? entities[0] : default)
                        : entities.FirstOrDefault(x => _info.Key != null && Values.Same(row.GetValueOrDefault(_info.Key.Name), _info.Key.Get(x)));
                    if (e == null) continue;
                    next = new(row, StringComparer.OrdinalIgnoreCase);
                    foreach (var c in cols)
                    {
                        var v = c.Get(e);
                        if (v == null && _ignoreNull || _ignoreDefault && Equals(v, Values.To(null, c.Prop.PropertyType))) continue;
                        next[c.Name] = v;
                    }
                }
                table.Rows[i] = next;
                count++;
            }
        }
        conn.Log($"UPDATE {_info.TableName} ({count} rows)");
        return count;
    }

    /// <summary>
    /// As with inserts, the update runs synchronously and the token is never read, while SqlSugar
    /// awaits the database.
    /// </summary>
    public Task<int> ExecuteCommandAsync(CancellationToken token = default) => Task.FromResult(ExecuteCommand());
    public Task<bool> ExecuteCommandHasChangeAsync(CancellationToken token = default) => Task.FromResult(ExecuteCommand() > 0);
}

internal sealed class Deleteable<T>(Conn conn, List<T> entities) : IDeleteable<T>
{
    private readonly EntityInfo _info = EntityInfo.Get(typeof(T));
    private readonly List<Func<object, bool>> _wheres = new();

    public IDeleteable<T> Where(Expression<Func<T, bool>> expression) { _wheres.Add(Lambdas.Bind1<bool>(expression)); return this; }

    /// <summary>Deletes the given entities by primary key, else the rows matching every Where.</summary>
    public Task<int> ExecuteCommandAsync(CancellationToken token = default)
    {
        if (entities != null && _info.Key == null) throw new SqlSugarException($"{typeof(T).Name} has no primary key");
        var keys = entities?.Select(e => _info.Key.Get(e)).ToList();
        var table = conn.Db.Table(typeof(T));
        int count;
        lock (table.Sync)
            count = table.Rows.RemoveAll(row =>
            {
                if (keys != null && !keys.Any(k => Values.Same(row.GetValueOrDefault(_info.Key.Name), k))) return false;
                var o = _wheres.Count == 0 ? null : _info.Materialize(row);
                return _wheres.All(w => w(o));
            });
        conn.Log($"DELETE FROM {_info.TableName} ({count} rows)");
        return Task.FromResult(count);
    }
}
