/*
 * Option entries for lists and trees, plus a helper that arranges a flat list of them into a tree
 * by ParentId.
 */
namespace Rendanix.Model;

/// <summary>选项</summary>
public class OptionItem
{
    public long Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public long ParentId { get; set; }
    public IEnumerable<OptionItem> Children { get; set; }
}

/// <summary>选项扩展</summary>
public static class OptionItemExtensions
{
    /// <summary>按 ParentId 组成树（返回新对象）；父项不在列表中的为根</summary>
    public static IEnumerable<OptionItem> ToTree(this IEnumerable<OptionItem> items)
    {
        // Copies each item, so the input objects are never changed; a null input gives an empty
        // result.
        var list = (items ?? []).Select(o => new OptionItem { Id = o.Id, Code = o.Code, Name = o.Name, ParentId = o.ParentId }).ToList();
        var byParent = list.ToLookup(o => o.ParentId);
        foreach (var o in list)
        {
            // An item whose ParentId is its own Id is not listed as its own child.
            var children = byParent[o.Id].Where(c => c != o).ToList();
            o.Children = children.Count > 0 ? children : null;
        }
        var ids = list.Select(o => o.Id).ToHashSet();
        // Example: items 1 (parent 0), 2 (parent 1) and 3 (parent 3) give roots 1 and 3, with 2
        // under 1.
        return list.Where(o => o.ParentId == o.Id || !ids.Contains(o.ParentId)).ToList();
    }
}
