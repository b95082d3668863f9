/*
 * Generic data access for entity T, bound to the main database connection. Reads go through a
 * queryable, and inserts report whether rows were written. Updates and soft deletes rewrite the
 * caller's column expression to add modify time and, when a user is present, modifier id and name.
 * Updates skip soft-deleted rows unless told otherwise, while hard deletes report true regardless
 * of rows affected. The soft delete builds its own IsDeleted = true expression and returns the
 * affected-row count.
 */
using System.Linq.Expressions;
using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar;

/// <summary>实体仓储</summary>
public interface ISqlSugarRepository<T> : IDisposable where T : class, new()
{
    /// <summary>实体所在的库（主库）</summary>
    ISqlSugarClient Context { get; }
    ISugarQueryable<T> AsQueryable();
    IInsertable<T> AsInsertable(T entity);
    IUpdateable<T> AsUpdateable(T entity);
    IUpdateable<T> AsUpdateable();
    ISqlSugarClient AsSugarClient();
    ITenant AsTenant();
    Task<T> GetByIdAsync(object id, CancellationToken cancellationToken = default);
    Task<T> GetFirstAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default);
    Task<List<T>> GetListAsync(CancellationToken cancellationToken = default);
    Task<List<T>> GetListAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default);
    Task<bool> IsAnyAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default);
    /// <summary>插入，写入了行时为 true</summary>
    Task<bool> InsertAsync(T entity, CancellationToken cancellationToken = default);
    /// <summary>批量插入，写入了行时为 true</summary>
    Task<bool> InsertAsync(IEnumerable<T> entities, CancellationToken cancellationToken = default);
    /// <summary>插入并返回雪花 Id</summary>
    Task<long> InsertReturnSnowflakeIdAsync(T entity, CancellationToken cancellationToken = default);
    /// <summary>按条件更新 <paramref name="columns"/> 中赋值的列；includeDeleted 为 false 时不动已软删除的行</summary>
    Task<bool> UpdateAsync(Expression<Func<T, T>> columns, Expression<Func<T, bool>> where, bool includeDeleted = false, CancellationToken cancellationToken = default);
    /// <summary>删除（执行了即为 true，没有匹配的行也是）</summary>
    Task<bool> DeleteAsync(T entity, CancellationToken cancellationToken = default);
    /// <summary>删除（执行了即为 true，没有匹配的行也是）</summary>
    Task<bool> DeleteAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default);
    /// <summary>软删除（IsDeleted 及修改人、修改时间），返回影响行数</summary>
    Task<int> FakeDeleteUserAsync(T entity, CancellationToken cancellationToken = default);
    /// <summary>软删除（IsDeleted 及修改人、修改时间），返回影响行数</summary>
    Task<int> FakeDeleteUserAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default);
}

/// <summary>实体仓储，工作在主库</summary>
public class SqlSugarRepository<T> : ISqlSugarRepository<T> where T : class, new()
{
    public SqlSugarRepository(ISqlSugarClient db)
    {
        // The constructor takes the main-database scope from the injected client's tenant, so
        // every operation here targets that connection.
        Context = db.AsTenant().GetConnectionScope(SqlSugarSetup.MainConfigId);
    }

    public ISqlSugarClient Context { get; }

    public ISugarQueryable<T> AsQueryable() => Context.Queryable<T>();
    public IInsertable<T> AsInsertable(T entity) => Context.Insertable(entity);
    public IUpdateable<T> AsUpdateable(T entity) => Context.Updateable(entity);
    public IUpdateable<T> AsUpdateable() => Context.Updateable<T>();
    public ISqlSugarClient AsSugarClient() => Context;
    public ITenant AsTenant() => Context.AsTenant();

    public Task<T> GetByIdAsync(object id, CancellationToken cancellationToken = default) =>
        GetFirstAsync(SqlSugarSetup.ById<T>(id), cancellationToken);

    public Task<T> GetFirstAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default) =>
        AsQueryable().FirstAsync(where, cancellationToken);

    public Task<List<T>> GetListAsync(CancellationToken cancellationToken = default) =>
        AsQueryable().ToListAsync(cancellationToken);

    public Task<List<T>> GetListAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default) =>
        AsQueryable().Where(where).ToListAsync(cancellationToken);

    public Task<bool> IsAnyAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default) =>
        AsQueryable().AnyAsync(where, cancellationToken);

    public async Task<bool> InsertAsync(T entity, CancellationToken cancellationToken = default) =>
        await Context.Insertable(entity).ExecuteCommandAsync(cancellationToken) > 0;

    public async Task<bool> InsertAsync(IEnumerable<T> entities, CancellationToken cancellationToken = default)
    {
        var list = entities?.ToList();
        // A null or empty sequence returns false without issuing an insert.
        return list is { Count: > 0 } && await Context.Insertable(list).ExecuteCommandAsync(cancellationToken) > 0;
    }

    public async Task<long> InsertReturnSnowflakeIdAsync(T entity, CancellationToken cancellationToken = default)
    {
        var id = typeof(T).GetProperty("Id");
        // T must have a long Id property, because the cast unboxes to long. An Id of 0 is replaced
        // with a generated one, and a preset Id is kept.
        if ((long)id.GetValue(entity) == 0) id.SetValue(entity, IdGenerator.NextId());
        // Returns 0 when the insert wrote no row.
        return await InsertAsync(entity, cancellationToken) ? (long)id.GetValue(entity) : 0;
    }

    public async Task<bool> UpdateAsync(Expression<Func<T, T>> columns, Expression<Func<T, bool>> where, bool includeDeleted = false, CancellationToken cancellationToken = default)
    {
        var update = Context.Updateable<T>().SetColumns(WithAudit(columns)).Where(where);
        // The not-deleted filter is added only when T has an IsDeleted property and includeDeleted
        // is false.
        if (!includeDeleted && typeof(T).GetProperty("IsDeleted") != null) update = update.Where(SqlSugarSetup.NotDeleted<T>());
        return await update.ExecuteCommandAsync(cancellationToken) > 0;
    }

    public async Task<bool> DeleteAsync(T entity, CancellationToken cancellationToken = default)
    {
        // The affected-row count is discarded, so the method returns true even when nothing
        // matched.
        await Context.Deleteable(entity).ExecuteCommandAsync(cancellationToken);
        return true;
    }

    public async Task<bool> DeleteAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default)
    {
        await Context.Deleteable<T>().Where(where).ExecuteCommandAsync(cancellationToken);
        return true;
    }

    public Task<int> FakeDeleteUserAsync(T entity, CancellationToken cancellationToken = default) =>
        FakeDeleteUserAsync(SqlSugarSetup.ById<T>(typeof(T).GetProperty("Id").GetValue(entity)), cancellationToken);

    public Task<int> FakeDeleteUserAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default)
    {
        // Builds u => new T { IsDeleted = true }. The parameter is required by the lambda shape
        // even though the body does not use it.
        var p = Expression.Parameter(typeof(T), "u");
        var columns = Expression.Lambda<Func<T, T>>(Expression.MemberInit(Expression.New(typeof(T)),
            Expression.Bind(typeof(T).GetProperty("IsDeleted"), Expression.Constant(true))), p);
        // No not-deleted filter is applied here, so matching rows that are already deleted are
        // updated again and counted.
        return Context.Updateable<T>().SetColumns(WithAudit(columns)).Where(where).ExecuteCommandAsync(cancellationToken);
    }

    public void Dispose() => GC.SuppressFinalize(this);

    /// <summary>给 new T { ... } 补上修改时间、修改人（调用方已赋值的列不动）</summary>
    private static Expression<Func<T, T>> WithAudit(Expression<Func<T, T>> columns)
    {
        // Only new T { ... } bodies can be extended. Any other expression passes through without
        // audit columns.
        if (columns.Body is not MemberInitExpression init) return columns;
        var user = SqlSugarSetup.CurrentUser();
        var values = new Dictionary<string, object> { ["ModifyTime"] = (DateTime?)DateTime.Now };
        // With no current user, or a user id of 0, only ModifyTime is added.
        if (user?.UserId > 0)
        {
            values["ModifyBy"] = user.UserId;
            values["ModifyUserName"] = SqlSugarSetup.UserName(user);
        }
        var bindings = init.Bindings.ToList();
        foreach (var (name, value) in values)
        {
            var prop = typeof(T).GetProperty(name);
            // Columns the caller already set keep their values, and audit columns that T does not
            // have are skipped.
            if (prop == null || bindings.Any(b => b.Member.Name == name)) continue;
            bindings.Add(Expression.Bind(prop, Expression.Constant(value, prop.PropertyType)));
        }
        // The original constructor and parameters are reused, so parameter references inside the
        // caller's bindings stay valid.
        return Expression.Lambda<Func<T, T>>(Expression.MemberInit(init.NewExpression, bindings), columns.Parameters);
    }
}
