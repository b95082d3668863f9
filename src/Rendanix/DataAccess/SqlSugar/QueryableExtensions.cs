/*
 * Adds request-driven ordering and paging to SqlSugar queries. OrderBuilder resolves the requested
 * field against T's public properties before building the order string. The paging overloads fill
 * in defaults for a null request, clamp bad values, run one synchronous ToPageList that also
 * counts the total, and optionally map the rows with Mapster.
 */
using System.Reflection;
using Mapster;
using Rendanix.Model.Request;
using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar;

/// <summary>分页与排序</summary>
public static class QueryableExtensions
{
    /// <summary>按请求的排序字段和方向排序；未指定字段时按 <paramref name="defaultOrderField"/> 倒序（最新在前）</summary>
    public static ISugarQueryable<T> OrderBuilder<T>(this ISugarQueryable<T> queryable, PageRequest request, string defaultOrderField = "CreateTime")
    {
        // Lookup ignores case and uses the property's real name. "createtime" orders by
        // CreateTime, and an unknown field falls through to the default ordering.
        var field = string.IsNullOrWhiteSpace(request?.Field) ? null
            : typeof(T).GetProperty(request.Field.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        if (field != null)
        {
            // Only "asc" or "ascend" (any case, trimmed) sort ascending. Anything else, including
            // a null order, sorts descending.
            var asc = request.Order?.Trim().ToLowerInvariant() is "asc" or "ascend";
            return queryable.OrderBy($"{field.Name} {(asc ? "asc" : "desc")}");
        }
        // The default field is looked up case-sensitively. If T lacks it, the query is returned
        // unordered.
        return typeof(T).GetProperty(defaultOrderField) != null ? queryable.OrderBy($"{defaultOrderField} desc") : queryable;
    }

    public static Task<IPagedList<T>> ToPagedListAsync<T>(this ISugarQueryable<T> queryable, PageRequest request, CancellationToken cancellationToken = default) =>
        queryable.ToPagedListAsync(request?.PageIndex ?? 1, request?.PageSize ?? 20, cancellationToken);

    /// <summary>分页后把每行映射为 <typeparamref name="TResult"/></summary>
    public static async Task<IPagedList<TResult>> ToPagedListAsync<T, TResult>(this ISugarQueryable<T> queryable, PageRequest request, CancellationToken cancellationToken = default)
    {
        var page = await queryable.ToPagedListAsync(request, cancellationToken);
        // Paging happens on T, and mapping happens afterwards, on only the page's rows.
        return new PagedList<TResult>(page.Items.Adapt<List<TResult>>(), page.PageIndex, page.PageSize, page.TotalCount);
    }

    public static Task<IPagedList<T>> ToPagedListAsync<T>(this ISugarQueryable<T> queryable, int pageIndex, int pageSize, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Index 0 or negative becomes 1, and a size of 0 or less becomes 20.
        pageIndex = Math.Max(pageIndex, 1);
        pageSize = pageSize > 0 ? pageSize : 20;
        var total = 0;
        // Runs synchronously and fills total with the unpaged row count. The returned task is
        // already completed.
        var items = queryable.ToPageList(pageIndex, pageSize, ref total);
        return Task.FromResult<IPagedList<T>>(new PagedList<T>(items, pageIndex, pageSize, total));
    }
}
