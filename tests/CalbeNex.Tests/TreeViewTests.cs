/*
 * Tests that TreeViewService.SetParentCheckState derives each parent's check state from its
 * children, resolving inner nodes before the root so that changes in leaves propagate upward.
 */
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Models;
using ZennemexNetShared.Services;

namespace CalbeNex.Tests;

public class TreeViewTests
{
    static TreeNode Node(string name, params TreeNode[] children) => new() { Name = name, Children = children.ToList() };

    [Fact]
    public void SetParentCheckState_FollowsTheChildrenBottomUp()
    {
        var a1 = Node("a1"); var a2 = Node("a2");
        var a = Node("a", a1, a2);
        var b = Node("b", Node("b1"));
        var root = Node("root", a, b);

        // With one of a's two leaves checked, a becomes Indeterminate, b stays Unchecked, and root
        // is Indeterminate because of a.
        a1.CheckState = CheckBoxState.Checked;
        TreeViewService.SetParentCheckState(root);
        Assert.Equal(CheckBoxState.Indeterminate, a.CheckState);
        Assert.Equal(CheckBoxState.Unchecked, b.CheckState);
        Assert.Equal(CheckBoxState.Indeterminate, root.CheckState);

        // Once every leaf is checked, a and b both become Checked, and so does root.
        a2.CheckState = CheckBoxState.Checked;
        b.Children[0].CheckState = CheckBoxState.Checked;
        TreeViewService.SetParentCheckState(root);
        Assert.Equal(CheckBoxState.Checked, a.CheckState);
        Assert.Equal(CheckBoxState.Checked, root.CheckState);
    }
}
