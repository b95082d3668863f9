/*
 * Page metadata plus one page of items. Page count and the previous/next flags are computed from
 * the stored index, size and total.
 */
namespace Rendanix.DataAccess;

/// <summary>分页结果</summary>
public interface IPagedList<T>
{
    int PageIndex { get; }
    int PageSize { get; }
    int TotalCount { get; }
    int TotalPages { get; }
    IEnumerable<T> Items { get; }
    bool HasPrevPages { get; }
    bool HasNextPages { get; }
}

/// <summary>分页结果</summary>
public class PagedList<T> : IPagedList<T>
{
    /// <summary>
    /// An empty first page of size 20.
    /// </summary>
    public PagedList() : this(Array.Empty<T>(), 1, 20, 0) { }

    public PagedList(IEnumerable<T> items, int pageIndex, int pageSize, int totalCount)
    {
        Items = items;
        PageIndex = pageIndex;
        PageSize = pageSize;
        TotalCount = totalCount;
    }

    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    /// <summary>
    /// Ceiling division. 45 rows at size 20 give (45 + 19) / 20 = 3 pages. A non-positive size
    /// gives 0 pages.
    /// </summary>
    public int TotalPages => PageSize > 0 ? (TotalCount + PageSize - 1) / PageSize : 0;
    public IEnumerable<T> Items { get; set; }
    public bool HasPrevPages => PageIndex > 1;
    /// <summary>
    /// On page 3 of 3 this is false, and it is also false whenever TotalPages is 0.
    /// </summary>
    public bool HasNextPages => PageIndex < TotalPages;
}
