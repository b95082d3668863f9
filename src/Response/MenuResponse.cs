/*
 * A menu tree node: Children nests further MenuResponse nodes, and ParentId holds the parent's Id.
 */
using Rendanix.Model;

namespace Rendanix.UserCenter.Response;

/// <summary>菜单（树）</summary>
public class MenuResponse
{
    public long Id { get; set; }
    public long ParentId { get; set; }
    /// <summary>
    /// AppId is returned but has no counterpart in AddMenuRequest.
    /// </summary>
    public long AppId { get; set; }
    public MenuType Type { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public string Component { get; set; }
    public string Redirect { get; set; }
    public string Permission { get; set; }
    public string Title { get; set; }
    public string Icon { get; set; }
    public bool IsIframe { get; set; }
    public string OutLink { get; set; }
    public bool IsHide { get; set; }
    public bool IsKeepAlive { get; set; }
    public bool IsAffix { get; set; }
    public int OrderNo { get; set; }
    /// <summary>
    /// Children has no initializer, so a leaf may carry null rather than an empty list.
    /// </summary>
    public List<MenuResponse> Children { get; set; }
}
