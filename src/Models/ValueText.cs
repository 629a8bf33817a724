/*
 * Models selectable value/text items in up to three levels: grandparent, parent and child. Search
 * filtering is a case-insensitive substring match, and a match at a higher level keeps that item's
 * whole subtree.
 */
using System.Linq;

namespace CalbeNex.Models;

public class ValueText
{
    /// <summary>
    /// Value is dynamic, so its type is only checked at runtime, and required forces every object
    /// initializer to set it.
    /// </summary>
    public required dynamic Value { get; set; }
    public string Text { get; set; } = "";
    public string? Code { get; set; } = null;
    public dynamic? Data { get; set; } = null;
    public bool? Checked { get; set; } = null;
    public string? HtmlText { get; set; } = null;
}


public class ValueTextParent
{
    public required dynamic Value { get; set; }
    public string Text { get; set; } = "";
    public string? HtmlText { get; set; } = null;
    public List<ValueText> Children { get; set; } = [];

    /// <summary>
    /// Returns all children when searchtext is empty or this parent's own text contains it,
    /// comparing upper-cased copies. Otherwise it returns only the children whose text contains it.
    /// Example: a parent "Fruit" searched with "rui" returns every child. searchtext must not be
    /// null.
    /// </summary>
    public IEnumerable<ValueText> FilteredChildren(string searchtext)
    {
        if (searchtext.Length <= 0)
            return Children;

        if ((Text ?? "").ToUpper().IndexOf(searchtext.ToUpper()) >= 0)
            return Children;

        return Children.Where(x => (x.Text ?? "").ToUpper().IndexOf(searchtext.ToUpper()) >= 0);
    }
}

public class ValueTextGrandParent
{
    public required dynamic Value { get; set; }
    public string Text { get; set; } = "";
    public string? HtmlText { get; set; } = null;
    public List<ValueTextParent> Children { get; set; } = [];
    public IEnumerable<ValueTextParent> FilteredChildren(string searchtext)
    {
        if (searchtext.Length <= 0)
            return Children;

        if ((Text ?? "").ToUpper().IndexOf(searchtext.ToUpper()) >= 0)
            return Children;

        // A parent is kept when its own text matches or when any of its children matches through
        // its own FilteredChildren, so a match at child level keeps the parent visible.
        return Children.Where(x =>
            (x.Text ?? "").ToUpper().IndexOf(searchtext.ToUpper()) >= 0
            || x.FilteredChildren(searchtext).Any()
        );
    }
}
