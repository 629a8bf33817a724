using ZennemexNetShared.Enumerators;

namespace ZennemexNetShared.Models;

/// <summary>
/// A node of the tree views. Depth and IsVisible are set by whoever builds the tree (level-1 nodes visible).
/// </summary>
public class TreeNode
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public List<TreeNode> Children { get; set; } = new();
    public int Depth { get; set; }
    public bool IsVisible { get; set; }
    public bool IsSelected { get; set; }
    public bool IsDisabled { get; set; }
    public CheckBoxState CheckState { get; set; }

    /// <summary>
    /// The node, at any depth under this one, whose Children hold the node with that id.
    /// </summary>
    public TreeNode? FindParentNode(Guid id)
    {
        if (Children.Any(x => x.Id == id)) return this;
        return Children.Select(x => x.FindParentNode(id)).FirstOrDefault(x => x != null);
    }

    /// <summary>
    /// Sets IsSelected on the node with that id; unselecting also unselects and hides its descendants.
    /// </summary>
    public void SetIsSelected(Guid id, bool isSelected)
    {
        var node = Find(id);
        if (node == null) return;
        node.IsSelected = isSelected;
        if (!isSelected) node.Children.ForEach(x => x.Close());
    }

    private TreeNode? Find(Guid id) =>
        Id == id ? this : Children.Select(x => x.Find(id)).FirstOrDefault(x => x != null);

    private void Close()
    {
        IsSelected = false;
        IsVisible = false;
        Children.ForEach(x => x.Close());
    }
}
