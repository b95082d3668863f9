// Stand-in for the SqlSugar ORM: entity mapping and the in-memory tables (rows stored as column values).
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SqlSugar;

/// <summary>A mapped column of an entity type.</summary>
internal sealed class Column
{
    /// <summary>
    /// Strings compare ordinally here (by character code, case-sensitive), whereas real SqlSugar
    /// sends the comparison to the database, which orders strings by its collation.
    /// </summary>
    public PropertyInfo Prop;
    public string Name => Prop.Name;
    public bool IsKey, OnlyIgnoreUpdate;
    public Func<object, object> Get;
    public Action<object, object> Set;
}

/// <summary>Mapping of a CLR type: table name, columns and key.</summary>
internal sealed class EntityInfo
{
    private static readonly ConcurrentDictionary<Type, EntityInfo> Cache = new();
    public Type Type;
    public string TableName;
    public Column[] Columns;
    public Column Key;
    public Dictionary<string, Column> ByName;

    public static EntityInfo Get(Type type) => Cache.GetOrAdd(type, Build);

    private static EntityInfo Build(Type type)
    {
        var cols = new List<Column>();
        foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).GroupBy(p => p.Name).Select(g => g.MaxBy(p => Depth(p.DeclaringType))))
        {
            if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0 || !IsScalar(p.PropertyType)) continue;
            if (p.GetCustomAttribute<Navigate>() != null) continue;
            var attr = p.GetCustomAttribute<SugarColumn>();
            if (attr?.IsIgnore == true) continue;
            var c = new Column
            {
                Prop = p,
                IsKey = attr?.IsPrimaryKey == true,
                OnlyIgnoreUpdate = attr?.IsOnlyIgnoreUpdate == true,
                Get = Getter(p),
                Set = Setter(p)
            };
            cols.Add(c);
        }
        var table = type.GetCustomAttribute<SugarTable>()?.TableName;
        return new EntityInfo
        {
            Type = type,
            TableName = string.IsNullOrEmpty(table) ? type.Name : table,
            Columns = cols.ToArray(),
            Key = cols.FirstOrDefault(c => c.IsKey),
            ByName = cols.GroupBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase)
        };
    }

    private static int Depth(Type t) => t.BaseType == null ? 0 : 1 + Depth(t.BaseType);

    public static bool IsScalar(Type t)
    {
        t = Nullable.GetUnderlyingType(t) ?? t;
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
            || t == typeof(DateTimeOffset) || t == typeof(Guid) || t == typeof(TimeSpan) || t == typeof(byte[]) || t == typeof(DateOnly);
    }

    internal static Func<object, object> Getter(PropertyInfo p)
    {
        var o = Expression.Parameter(typeof(object));
        return Expression.Lambda<Func<object, object>>(Expression.Convert(Expression.Property(Expression.Convert(o, p.DeclaringType), p), typeof(object)), o).Compile();
    }

    internal static Action<object, object> Setter(PropertyInfo p)
    {
        var o = Expression.Parameter(typeof(object));
        var v = Expression.Parameter(typeof(object));
        return Expression.Lambda<Action<object, object>>(Expression.Assign(Expression.Property(Expression.Convert(o, p.DeclaringType), p), Expression.Convert(v, p.PropertyType)), o, v).Compile();
    }

    public object New() => Activator.CreateInstance(Type);

    /// <summary>An instance with every field at its default value (an unmatched LEFT JOIN row).</summary>
    public object Empty() => Type == typeof(string) ? null : RuntimeHelpers.GetUninitializedObject(Type);

    /// <summary>Builds a fresh object from a stored row; <paramref name="skip"/> columns keep their defaults.</summary>
    public object Materialize(Dictionary<string, object> row, ICollection<string> skip = null)
    {
        var o = New();
        foreach (var c in Columns)
            if (row.TryGetValue(c.Name, out var v) && (skip == null || !skip.Contains(c.Name)))
                c.Set(o, Values.To(v, c.Prop.PropertyType));
        return o;
    }

    public Dictionary<string, object> ToRow(object entity)
    {
        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var c in Columns) row[c.Name] = c.Get(entity);
        return row;
    }

    public Column Find(string name) => ByName.TryGetValue(name, out var c) ? c
        : throw new SqlSugarException($"{Type.Name} has no column {name}");
}

internal static class Values
{
    /// <summary>Converts a value to the given type (enums, numbers, nullables, strings).</summary>
    public static object To(object v, Type t)
    {
        if (v == null || v is DBNull) return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
        if (t.IsInstanceOfType(v)) return v;
        var u = Nullable.GetUnderlyingType(t) ?? t;
        if (u.IsInstanceOfType(v)) return v;
        if (u.IsEnum) return v is string s ? Enum.Parse(u, s, true) : Enum.ToObject(u, Convert.ChangeType(v, Enum.GetUnderlyingType(u), CultureInfo.InvariantCulture));
        if (u == typeof(string)) return Convert.ToString(v, CultureInfo.InvariantCulture);
        if (u == typeof(Guid)) return Guid.Parse(v.ToString());
        if (v is Enum) v = Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()), CultureInfo.InvariantCulture);
        return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
    }

    public static bool Same(object a, object b)
    {
        if (a == null || b == null) return a == null && b == null;
        return a.Equals(b) || a.Equals(To(b, a.GetType()));
    }

    public static int Compare(object a, object b)
    {
        if (a == null) return b == null ? 0 : -1;
        if (b == null) return 1;
        // Strings compare ordinally here (by character code, case-sensitive), whereas real
        // SqlSugar sends the comparison to the database, which orders strings by its collation.
        if (a is string s) return string.CompareOrdinal(s, (string)b);
        return ((IComparable)a).CompareTo(b);
    }
}

/// <summary>One table: rows are replaced, never changed in place, so a snapshot is a list copy.</summary>
internal sealed class Table
{
    public readonly object Sync = new();
    public List<Dictionary<string, object>> Rows = new();

    public Dictionary<string, object>[] Read()
    {
        lock (Sync) return Rows.ToArray();
    }
}

/// <summary>The in-memory database of one ConfigId, with a snapshot transaction.</summary>
internal sealed class Database
{
    private readonly ConcurrentDictionary<string, Table> _tables = new(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, List<Dictionary<string, object>>> _snapshot;
    private int _depth;

    public Table Table(Type type) => _tables.GetOrAdd(EntityInfo.Get(type).TableName, _ => new Table());

    /// <summary>
    /// Writes made between Begin and Commit are visible at once to every reader of this Database,
    /// unlike a database transaction, which keeps them from other connections until commit.
    /// </summary>
    public void Begin()
    {
        lock (this)
        {
            if (_depth++ > 0) return;
            _snapshot = _tables.ToDictionary(t => t.Key, t => { lock (t.Value.Sync) return new List<Dictionary<string, object>>(t.Value.Rows); });
        }
    }

    public void Commit()
    {
        lock (this)
            if (_depth > 0 && --_depth == 0) _snapshot = null;
    }

    public void Rollback()
    {
        lock (this)
        {
            if (_depth == 0) return;
            // Every table is put back to its snapshot, so writes by any caller since Begin are
            // lost and tables first used after Begin become empty, whereas a real rollback undoes
            // only that transaction's own changes.
            foreach (var t in _tables)
                lock (t.Value.Sync)
                    t.Value.Rows = _snapshot.TryGetValue(t.Key, out var rows) ? rows : new();
            _snapshot = null;
            _depth = 0;
        }
    }
}

public class SqlSugarException : Exception
{
    public SqlSugarException(string message) : base(message) { }
}
