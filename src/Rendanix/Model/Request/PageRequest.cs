/*
 * Paging and sort input. With no values set, it asks for page 1 of 20 rows, and page numbers start
 * at 1.
 */
namespace Rendanix.Model.Request;

/// <summary>分页查询请求</summary>
public class PageRequest
{
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    /// <summary>排序字段</summary>
    public string Field { get; set; }
    /// <summary>排序方向：asc/desc/ascend/descend</summary>
    public string Order { get; set; }
}
