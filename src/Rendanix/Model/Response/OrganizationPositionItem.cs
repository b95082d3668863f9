/*
 * Organization tree node that also lists its positions; PositionItem carries a position's Id, code
 * and name.
 */
namespace Rendanix.Model;

/// <summary>机构-职位树节点</summary>
public class OrganizationPositionItem
{
    public long Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public long ParentId { get; set; }
    public bool Disabled { get; set; }
    public IEnumerable<PositionItem> Positions { get; set; }
    public IEnumerable<OrganizationPositionItem> Children { get; set; }
}

/// <summary>职位项</summary>
public class PositionItem
{
    public long Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
}
