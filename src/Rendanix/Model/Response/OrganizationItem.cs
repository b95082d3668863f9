/*
 * Node of an organization tree for display, with a disabled flag, a HasOwn marker and nested
 * children.
 */
namespace Rendanix.Model;

/// <summary>机构树节点</summary>
public class OrganizationItem
{
    public long Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public long ParentId { get; set; }
    public bool Disabled { get; set; }
    /// <summary>自身或下级是否配置了职位角色</summary>
    public bool HasOwn { get; set; }
    public IEnumerable<OrganizationItem> Children { get; set; }
}
