/*
 * Renders each drop-down variant inside FormPage with bUnit and drives it through its markup.
 * Typing into the search input filters items regardless of case. Clicking an item writes its Value
 * through the bound field, and the text box shows its caption. The None option stands for the
 * default of the item type, and All stands for -1. The last tests call the filter, HasValue and
 * HasItems extensions on the value-text lists directly.
 */
using System.ComponentModel.DataAnnotations;
using CalbeNex.Controls;
using CalbeNex.Models;
using CalbeNex.StaticValueServices;
using Microsoft.AspNetCore.Components;

namespace CalbeNex.Tests.Controls;

public class DropDownTests : BunitContext
{
    class Model
    {
        public int Choice { get; set; }
        public int? Maybe { get; set; }
        public List<int>? Ids { get; set; }
        [Range(2, 9)] public int Ranged { get; set; }
    }

    /// <summary>
    /// Renders the form page over m; body receives the page, so each test can call its Input helper
    /// to bind a model field two-way.
    /// </summary>
    IRenderedComponent<FormPage> Page(Model m, Func<FormPage, RenderFragment> body) =>
        Render<FormPage>(p => p.Add(x => x.Model, m).Add(x => x.Body, body));

    /// <summary>
    /// Three flat items with Values 1 to 3; tests refer to them both by position and by value.
    /// </summary>
    static List<ValueText> Colors() => [new() { Value = 1, Text = "Red" }, new() { Value = 2, Text = "Green" }, new() { Value = 3, Text = "Blue" }];

    /// <summary>
    /// Parents hold Values 10 and 20 and their children 1 to 4, so HasValue below can be checked
    /// against both levels.
    /// </summary>
    static List<ValueTextParent> Groups() =>
    [
        new() { Value = 10, Text = "Fruit", Children = [new() { Value = 1, Text = "Apple" }, new() { Value = 2, Text = "Cherry" }] },
        new() { Value = 20, Text = "Veg", Children = [new() { Value = 3, Text = "Carrot" }, new() { Value = 4, Text = "Cabbage" }] },
    ];

    /// <summary>
    /// Trimmed text of each element in document order, compared against the expected captions.
    /// </summary>
    static string[] Texts(IEnumerable<AngleSharp.Dom.IElement> items) => items.Select(x => x.TextContent.Trim()).ToArray();

    [Fact]
    public void DropDown_SearchFilters_ClickSetsValueAndBoxShowsText_AllAndNoneOptions()
    {
        // Choice starts at 3, so the box must show Blue before any click.
        var m = new Model { Choice = 3 };
        var changes = 0;
        var cut = Page(m, pg => pg.Input<ZennemexDropDown<int>, int>(() => m.Choice,
            ("ShowAllOption", true), ("ShowNoneOption", true), ("DataSource", Colors()),
            ("OnValueChange", EventCallback.Factory.Create(this, () => changes++))));
        var box = () => cut.Find("input.dropdown-toggle").GetAttribute("value");
        var items = () => cut.FindAll("li .dropdown-item");

        Assert.Equal("Blue", box());
        // None is listed first and All second, both ahead of the data items.
        Assert.Equal(["- None -", "- All -", "Red", "Green", "Blue"], Texts(items()));

        // The match ignores case: "rE" is found in Red and in Green, not in Blue, and the None and
        // All entries drop out while a search is active.
        cut.Find(".search-item input").Input("rE");
        Assert.Equal(["Red", "Green"], Texts(items()));
        // Index 1 of the filtered list is Green: the click sets Choice to 2, shows Green in the
        // box and fires OnValueChange once.
        items()[1].Click();
        Assert.Equal((2, "Green", 1), (m.Choice, box(), changes));

        // Clearing the search brings back all five entries, so index 1 is All again and index 0 is
        // None.
        cut.Find(".search-item input").Input("");
        Assert.Equal(5, items().Count);
        items()[1].Click();
        // All writes -1 and None writes 0, the default of int.
        Assert.Equal((-1, "- All -"), (m.Choice, box()));
        items()[0].Click();
        Assert.Equal((0, "- None -"), (m.Choice, box()));
    }

    [Fact]
    public void DropDown_NoneIsTheDefaultOfTItem_AndIsNotAddedOverAnEntryHoldingIt()
    {
        var m = new Model { Maybe = 2 };
        var cut = Page(m, pg => pg.Input<ZennemexDropDown<int?>, int?>(() => m.Maybe, ("ShowNoneOption", true), ("DataSource", Colors())));
        // With int? the None entry writes null, the default of int?, rather than 0.
        cut.FindAll("li .dropdown-item")[0].Click();
        Assert.Null(m.Maybe);
        Assert.Equal("- None -", cut.Find("input.dropdown-toggle").GetAttribute("value"));

        // Here an entry already holds 0, the int default, so no None entry is added, and the box
        // shows "Unknown" for Choice 0.
        var zero = new List<ValueText> { new() { Value = 0, Text = "Unknown" }, new() { Value = 1, Text = "Red" } };
        var cut2 = Page(m, pg => pg.Input<ZennemexDropDown<int>, int>(() => m.Choice, ("ShowNoneOption", true), ("DataSource", zero)));
        Assert.Equal(["Unknown", "Red"], Texts(cut2.FindAll("li .dropdown-item")));
        Assert.Equal("Unknown", cut2.Find("input.dropdown-toggle").GetAttribute("value"));
    }

    [Fact]
    public void MultiSelect_ClicksAddChips_XRemoves_AllCollapsesTheSelection()
    {
        var m = new Model();
        // Ids starts null; chips are the .border elements inside the toggle, one per selected
        // value.
        var cut = Page(m, pg => pg.Input<ZennemexMultiSelectDropDown<int>, List<int>?>(() => m.Ids, ("ShowAllOption", true), ("DataSource", Colors())));
        var chips = () => Texts(cut.FindAll(".dropdown-toggle .border"));
        // Looks an item up by its caption and fails unless exactly one matches.
        var item = (string text) => cut.FindAll("li").Single(x => x.TextContent.Trim() == text);

        item("Red").Click();
        item("Green").Click();
        Assert.Equal([1, 2], m.Ids);
        Assert.Equal(["Red", "Green"], chips());

        // The first chip's remove button takes Red out of both the bound list and the chips.
        cut.FindAll(".multiselectremove")[0].Click();
        Assert.Equal([2], m.Ids);
        Assert.Equal(["Green"], chips());

        // Ids is [2] here; adding Red and then Blue selects every item, so the selection collapses
        // to [-1] and a single All chip.
        item("Red").Click();
        item("Blue").Click();
        Assert.Equal([-1], m.Ids);
        Assert.Equal(["- All -"], chips());

        // Picking an item while All is selected replaces it: [-1] becomes [2].
        item("Green").Click();
        Assert.Equal([2], m.Ids);
        // All toggles: the first click sets [-1], and the second empties the list rather than
        // setting it to null.
        item("- All -").Click();
        Assert.Equal([-1], m.Ids);
        item("- All -").Click();
        Assert.Empty(m.Ids!);
        Assert.Empty(chips());
    }

    [Fact]
    public void DropDownWithParent_SearchKeepsMatchingChildren_BoxShowsParentAndChild()
    {
        var m = new Model();
        var cut = Page(m, pg => pg.Input<ZennemexDropDownWithParent<int>, int>(() => m.Choice, ("DataSource", Groups())));
        // The selector takes every direct row of the list except the search row, so parent
        // headings and children are counted together.
        var rows = () => Texts(cut.FindAll("ul > li > div:not(.search-item)"));

        // A parent stays only with its matching children: "ca" keeps Carrot and Cabbage under Veg,
        // and "ap" keeps Apple under Fruit.
        cut.Find(".search-item input").Input("ca");
        Assert.Equal(["Veg", "Carrot", "Cabbage"], rows());
        cut.Find(".search-item input").Input("ap");
        Assert.Equal(["Fruit", "Apple"], rows());

        cut.Find(".search-item input").Input("");
        // Child rows carry ps-4; with no search, index 1 is Cherry (Value 2), and the box joins
        // parent and child with " - ".
        cut.FindAll(".ps-4")[1].Click();
        Assert.Equal(2, m.Choice);
        Assert.Equal("Fruit - Cherry", cut.Find("input.dropdown-toggle").GetAttribute("value"));
    }

    [Fact]
    public void DropDownWithParent_AnEditedFieldThatFailsValidationShowsIsInvalid()
    {
        var m = new Model();
        // Ranged must be from 2 to 9; clicking Apple writes 1, FormPage's DataAnnotationsValidator
        // flags the field, and the box gets is-invalid.
        var cut = Page(m, pg => pg.Input<ZennemexDropDownWithParent<int>, int>(() => m.Ranged, ("DataSource", Groups())));
        cut.FindAll(".ps-4")[0].Click();
        Assert.Contains("is-invalid", cut.Find("input.dropdown-toggle").ClassList);
    }

    [Fact]
    public void DropDownWithGrandParent_TwoLevelMenu_BoxShowsGroupSubItem()
    {
        var m = new Model();
        // The second group's only parent repeats its grandparent's caption, Drinks, and the box
        // shows that caption once: "Drinks - Tea".
        List<ValueTextGrandParent> source =
        [
            new() { Value = 100, Text = "Food", Children = Groups() },
            new() { Value = 200, Text = "Drinks", Children = [new() { Value = 30, Text = "Drinks", Children = [new() { Value = 5, Text = "Tea" }] }] },
        ];
        var cut = Page(m, pg => pg.Input<ZennemexDropDownWithGrandParent<int>, int>(() => m.Choice, ("DataSource", source)));
        var items = () => cut.FindAll(".dropdown-item");

        // Only leaf rows carry dropdown-item, so the list holds the five children across both
        // groups, in source order.
        Assert.Equal(["Apple", "Cherry", "Carrot", "Cabbage", "Tea"], Texts(items()));
        // "bb" matches only Cabbage; clicking it writes 4, and the box names the grandparent, the
        // parent and the child.
        cut.Find(".search-item input").Input("bb");
        Assert.Equal(["Cabbage"], Texts(items()));
        items()[0].Click();
        Assert.Equal(4, m.Choice);
        Assert.Equal("Food - Veg - Cabbage", cut.Find("input.dropdown-toggle").GetAttribute("value"));

        cut.Find(".search-item input").Input("");
        // With the search cleared, index 4 is Tea.
        items()[4].Click();
        Assert.Equal("Drinks - Tea", cut.Find("input.dropdown-toggle").GetAttribute("value"));
    }

    [Fact]
    public void DropDownWithGrandParent_NoneShowsItsCaptionOnce()
    {
        var m = new Model();
        var cut = Page(m, pg => pg.Input<ZennemexDropDownWithGrandParent<int>, int>(() => m.Choice,
            ("ShowNoneOption", true), ("DataSource", new List<ValueTextGrandParent> { new() { Value = 100, Text = "Food", Children = Groups() } })));

        // Choice is 0, so the box shows the None caption, and the menu's .b-600 entries must not
        // repeat it.
        Assert.Equal("- None -", cut.Find("input.dropdown-toggle").GetAttribute("value")!.Trim());
        Assert.DoesNotContain("- None -", Texts(cut.FindAll(".dropdown-menuitems .b-600")));
    }

    /// <summary>
    /// The Fruit parent is filtered against its own caption and each child's caption, ignoring
    /// case: "fRu" matches the parent and keeps both children, "ERR" keeps only Cherry, and "zz"
    /// keeps nothing.
    /// </summary>
    [Theory]
    [InlineData("", "Apple,Cherry")]
    [InlineData("fRu", "Apple,Cherry")]
    [InlineData("ERR", "Cherry")]
    [InlineData("zz", "")]
    public void ValueTextParent_FilteredChildren(string search, string expected) =>
        Assert.Equal(expected, string.Join(",", Groups()[0].FilteredChildren(search).Select(x => x.Text)));

    /// <summary>
    /// A parent stays when the search hits the grandparent, the parent itself or one of its
    /// children: "FOOD" keeps both parents, while "veg" and "rrot" (from Carrot) keep only Veg.
    /// </summary>
    [Theory]
    [InlineData("", "Fruit,Veg")]
    [InlineData("FOOD", "Fruit,Veg")]
    [InlineData("veg", "Veg")]
    [InlineData("rrot", "Veg")]
    [InlineData("zz", "")]
    public void ValueTextGrandParent_FilteredChildren(string search, string expected) =>
        Assert.Equal(expected, string.Join(",", new ValueTextGrandParent { Value = 1, Text = "Food", Children = Groups() }.FilteredChildren(search).Select(x => x.Text)));

    [Fact]
    public void OtherStaticValueServices_HasValueSearchesChildren_HasItemsSkipsAllAndNone()
    {
        var groups = Groups();
        // HasValue searches parents and children alike: 20 is a parent, 4 is a child, and 5 is
        // neither.
        Assert.True(groups.HasValue(20));
        Assert.True(groups.HasValue(4));
        Assert.False(groups.HasValue(5));
        Assert.True(Colors().HasValue(3));
        Assert.False(Colors().HasValue(4));

        // HasItems skips entries with Value 0 or -1, so a list of placeholders alone counts as
        // empty.
        List<ValueText> placeholders = [new() { Value = 0, Text = "- None -" }, new() { Value = -1, Text = "- All -" }];
        Assert.False(placeholders.HasItems());
        Assert.True(placeholders.Concat(Colors()).ToList().HasItems());
        // A parent with Value -1 is skipped even though its children are real, and a parent
        // holding only placeholder children does not count.
        Assert.False(new List<ValueTextParent> { new() { Value = 5, Children = placeholders }, new() { Value = -1, Children = Colors() } }.HasItems());
        Assert.True(groups.HasItems());
    }
}
