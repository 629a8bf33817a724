using System.Linq.Expressions;
using CalbeNex.Controls;
using CalbeNex.Models;
using Microsoft.AspNetCore.Components;

namespace CalbeNex.Tests.Controls;

public class ControlsTests : BunitContext
{
    class Model
    {
        public List<int>? Ids { get; set; }
    }

    IRenderedComponent<FormPage> Page(Model m, Func<FormPage, RenderFragment> body) =>
        Render<FormPage>(p => p.Add(x => x.Model, m).Add(x => x.Body, body));

    static List<ValueText> Colors() => [new() { Value = 1, Text = "Red" }, new() { Value = 2, Text = "Green" }, new() { Value = 3, Text = "Blue" }];

    [Fact]
    public void CheckBoxList_TilesAddAndRemove_AndAllChecksOrClearsEveryTile()
    {
        var m = new Model();
        var cut = Page(m, pg => pg.Bind<ZennemexCheckBoxList<int>, List<int>>(() => m.Ids,
            ("DataSource", Colors()), ("ShowAllOption", true), ("ValidationFor", (Expression<Func<List<int>>>)(() => m.Ids))));
        var tiles = () => cut.FindAll(".cursor-pointer");
        var checkedTexts = () => cut.FindAll(".checkeditem").Select(x => x.TextContent).ToList();

        tiles()[2].Click();
        Assert.Equal([2], m.Ids);
        Assert.Equal(["Green"], checkedTexts());

        tiles()[0].Click();
        Assert.Equal([1, 2, 3], m.Ids!.Order());
        Assert.Equal(["- All -", "Red", "Green", "Blue"], checkedTexts());

        tiles()[1].Click();
        Assert.Equal([2, 3], m.Ids!.Order());
        Assert.Equal(["Green", "Blue"], checkedTexts());

        tiles()[1].Click();
        Assert.Equal(["- All -", "Red", "Green", "Blue"], checkedTexts());
        tiles()[0].Click();
        Assert.Empty(m.Ids!);
        Assert.Empty(checkedTexts());
    }
}
