/*
 * Renders each full control inside FormPage with bUnit, drives it with input, change, click and
 * submit events, and checks the bound Model, the rendered markup and the validation feedback. The
 * calendar is rendered on its own. Page wraps a body in a FormPage over the model, All strings
 * several fragments into one body, and Colors supplies a three-entry data source.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using CalbeNex.Controls;
using CalbeNex.Models;
using Microsoft.AspNetCore.Components;
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Models;

namespace CalbeNex.Tests.Controls;

public class ControlsTests : BunitContext
{
    class Model
    {
        [Display(Name = "Title"), Required] public string? Title { get; set; }
        public int Qty { get; set; }
        public decimal Price { get; set; }
        public DateTime Due { get; set; }
        public DateTime? When { get; set; }
        public string? Notes { get; set; }
        public bool Flag { get; set; }
        public int Choice { get; set; }
        public decimal Amount { get; set; }
        public List<int>? Ids { get; set; }
        public TreeNode Tree { get; set; } = new();
        public DayOfWeek Day { get; set; }
    }

    /// <summary>
    /// Loose mode lets the controls' script calls through without setup, and the tree test reads
    /// the recorded eval calls.
    /// </summary>
    public ControlsTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    IRenderedComponent<FormPage> Page(Model m, Func<FormPage, RenderFragment> body) =>
        Render<FormPage>(p => p.Add(x => x.Model, m).Add(x => x.Body, body));

    /// <summary>
    /// Each part is added in turn, so a page can hold several inputs in one body.
    /// </summary>
    static RenderFragment All(params RenderFragment[] parts) => b => { foreach (var part in parts) b.AddContent(0, part); };

    static List<ValueText> Colors() => [new() { Value = 1, Text = "Red" }, new() { Value = 2, Text = "Green" }, new() { Value = 3, Text = "Blue" }];

    [Fact]
    public void TextBox_TypingSetsTheModel_TypeFollowsTItem_LabelAndValidationShow_OnValueChangeFires()
    {
        var m = new Model();
        var changes = 0;
        var cut = Page(m, pg => All(
            pg.Input<ZennemexTextBox<string>, string?>(() => m.Title, ("OnValueChange", EventCallback.Factory.Create(this, () => changes++))),
            pg.Input<ZennemexTextBox<int>, int>(() => m.Qty),
            pg.Input<ZennemexTextBox<decimal>, decimal>(() => m.Price),
            pg.Input<ZennemexTextBox<DateTime>, DateTime>(() => m.Due)));
        var inputs = () => cut.FindAll("input");

        // The input type follows TItem: string gives text, int and decimal give number, and
        // DateTime gives date.
        Assert.Equal(["text", "number", "number", "date"], inputs().Select(x => x.GetAttribute("type")));
        // The label text comes from the Display attribute's Name.
        Assert.Equal("Title", cut.Find("label").TextContent);

        // Submitting with no title runs the Required rule, and the message and is-invalid land on
        // the title box.
        cut.Find("form").Submit();
        Assert.Equal("The Title field is required.", cut.Find(".invalid-feedback").TextContent.Trim());
        Assert.Contains("is-invalid", inputs()[0].ClassName);

        // The title takes an Input and a Change, which together raise OnValueChange once, as the
        // count below expects. The numbers are set by Change and the date by Input.
        inputs()[0].Input("Lamp");
        inputs()[0].Change("Lamp");
        inputs()[1].Change("5");
        inputs()[2].Change("2.5");
        inputs()[3].Input("2024-03-05");
        Assert.Equal(("Lamp", 5, 2.5m, new DateTime(2024, 3, 5)), (m.Title, m.Qty, m.Price, m.Due));
        Assert.Equal(1, changes);
        Assert.Equal("", cut.Find(".invalid-feedback").TextContent.Trim());
        // The date value is rendered back in yyyy-MM-dd form.
        Assert.Equal("2024-03-05", inputs()[3].GetAttribute("value"));
    }

    [Fact]
    public void TextArea_MultiLineTextSetsTheModel_RowsAndNotesShow()
    {
        var m = new Model();
        // Rows becomes the textarea's rows attribute, and Notes shows in a div.text-secondary.
        var cut = Page(m, pg => pg.Input<ZennemexTextArea<string>, string?>(() => m.Notes, ("Rows", 5), ("Notes", "Max 200 chars")));

        cut.Find("textarea").Input("line 1\nline 2");

        Assert.Equal("line 1\nline 2", m.Notes);
        Assert.Equal("5", cut.Find("textarea").GetAttribute("rows"));
        Assert.Equal("Max 200 chars", cut.Find("div.text-secondary").TextContent);
    }

    [Fact]
    public void TextBox_TextArea_FlagTextThatDoesNotConvert_MarkEditedInvalidFields_ShowNullableDates()
    {
        // Qty 7 and Choice 3 are the values that must survive the unconvertible text below, and
        // When fills both date fields.
        var m = new Model { Title = "Lamp", Qty = 7, Choice = 3, When = new DateTime(2024, 3, 5) };
        var cut = Page(m, pg => All(
            pg.Input<ZennemexTextBox<string>, string?>(() => m.Title),
            pg.Input<ZennemexTextBox<int>, int>(() => m.Qty),
            pg.Input<ZennemexTextArea<int>, int>(() => m.Choice),
            pg.Input<ZennemexTextBox<DateTime?>, DateTime?>(() => m.When),
            pg.Input<ZennemexTextArea<DateTime?>, DateTime?>(() => m.When)));
        var fields = () => cut.FindAll(".form-control");

        Assert.Equal(("date", "2024-03-05", "2024-03-05"), (fields()[3].GetAttribute("type"), fields()[3].GetAttribute("value"), fields()[4].GetAttribute("value")));
        fields()[0].Input("");
        fields()[1].Change("abc");
        fields()[2].Input("abc");
        // Text that doesn't convert leaves the model as it was and gives a not-valid message,
        // while the two date fields keep empty feedback.
        Assert.Equal((7, 3), (m.Qty, m.Choice));
        Assert.Equal(["The Title field is required.", "The Qty field is not valid.", "The Choice field is not valid.", "", ""],
            cut.FindAll(".invalid-feedback").Select(x => x.TextContent.Trim()));
        Assert.All(fields().Take(3), x => Assert.Contains("is-invalid", x.ClassName));
    }

    [Fact]
    public void CheckBox_ClickSetsTheBool_NotesRender()
    {
        var m = new Model();
        // Notes is rendered as markup, so the <b> tag becomes an element.
        var cut = Page(m, pg => pg.Input<ZennemexCheckBox, bool>(() => m.Flag, ("Label", "Active"), ("Notes", "<b>shown on the list</b>")));

        cut.Find("input[type=checkbox]").Change(true);
        Assert.True(m.Flag);
        cut.Find("input[type=checkbox]").Change(false);
        Assert.False(m.Flag);
        Assert.Equal("Active", cut.Find("label").TextContent);
        Assert.Equal("shown on the list", cut.Find("b").TextContent);
    }

    [Fact]
    public void CheckBoxList_TilesAddAndRemove_AndAllChecksOrClearsEveryTile()
    {
        var m = new Model();
        // With ShowAllOption the first tile is "- All -", followed by Red, Green and Blue in
        // DataSource order.
        var cut = Page(m, pg => pg.Input<ZennemexCheckBoxList<int>, List<int>?>(() => m.Ids, ("DataSource", Colors()), ("ShowAllOption", true)));
        var tiles = () => cut.FindAll(".cursor-pointer");
        var checkedTexts = () => cut.FindAll(".checkeditem").Select(x => x.TextContent).ToList();

        tiles()[2].Click();
        Assert.Equal([2], m.Ids);
        Assert.Equal(["Green"], checkedTexts());

        // Picking All puts every value in the list, with no value for All itself, and marks All's
        // tile too. Order() is used because the test does not fix the list's order.
        tiles()[0].Click();
        Assert.Equal([1, 2, 3], m.Ids!.Order());
        Assert.Equal(["- All -", "Red", "Green", "Blue"], checkedTexts());

        // Unpicking Red removes it and clears All's check.
        tiles()[1].Click();
        Assert.Equal([2, 3], m.Ids!.Order());
        Assert.Equal(["Green", "Blue"], checkedTexts());

        // Picking Red again makes every entry picked, so All shows checked once more; picking All
        // then clears the whole list.
        tiles()[1].Click();
        Assert.Equal(["- All -", "Red", "Green", "Blue"], checkedTexts());
        tiles()[0].Click();
        Assert.Empty(m.Ids!);
        Assert.Empty(checkedTexts());
    }

    [Fact]
    public void RadioButton_YesAndNoSetTheBool()
    {
        var m = new Model();
        var cut = Page(m, pg => pg.Input<ZennemexRadioButton, bool>(() => m.Flag));

        // Two labels, Yes then No, stand for true and false, and the checked attribute follows the
        // model.
        Assert.Equal(["Yes", "No"], cut.FindAll("label.cursor-pointer").Select(x => x.TextContent));
        cut.Find("input[value=true]").Change("true");
        Assert.True(m.Flag);
        Assert.True(cut.Find("input[value=true]").HasAttribute("checked"));
        cut.Find("input[value=false]").Change("false");
        Assert.False(m.Flag);
        Assert.True(cut.Find("input[value=false]").HasAttribute("checked"));
    }

    [Fact]
    public void RadioButtonList_PickingARadioSetsTheValue()
    {
        var m = new Model { Choice = 1 };
        var cut = Page(m, pg => pg.Input<ZennemexRadioButtonList<int>, int>(() => m.Choice, ("DataSource", Colors())));

        // Each radio's value attribute is its entry's Value, so value='3' is Blue.
        Assert.True(cut.Find("input[value='1']").HasAttribute("checked"));
        cut.Find("input[value='3']").Change("3");

        Assert.Equal(3, m.Choice);
        Assert.True(cut.Find("input[value='3']").HasAttribute("checked"));
        Assert.False(cut.Find("input[value='1']").HasAttribute("checked"));
    }

    [Fact]
    public void RadioButtonList_PickingARadioSetsAnEnumValue()
    {
        var m = new Model();
        List<ValueText> days = [new() { Value = DayOfWeek.Monday, Text = "Mon" }, new() { Value = DayOfWeek.Tuesday, Text = "Tue" }];
        var cut = Page(m, pg => pg.Input<ZennemexRadioButtonList<DayOfWeek>, DayOfWeek>(() => m.Day, ("DataSource", days)));

        // An enum Value is rendered by its name, and on change that name is turned back into the
        // enum.
        cut.Find("input[value=Tuesday]").Change("Tuesday");
        Assert.Equal(DayOfWeek.Tuesday, m.Day);
    }

    [Fact]
    public void Display_ShowsDataSourceText_OrFormat_OrRawValue()
    {
        var m = new Model { Choice = 2, Qty = 9, Due = new DateTime(2024, 3, 5), Title = "ignored" };
        var cut = Page(m, pg => All(
            pg.Bind<ZennemexDisplay<int>, int>(() => m.Choice, ("DataSource", Colors())),
            pg.Bind<ZennemexDisplay<int>, int>(() => m.Qty, ("DataSource", Colors())),
            pg.Bind<ZennemexDisplay<DateTime>, DateTime>(() => m.Due, ("Format", "yyyy MMM dd")),
            pg.Bind<ZennemexDisplay<string>, string?>(() => m.Title, ("RawValue", "as given"))));

        // Choice 2 shows its entry's text, and Qty 9 has no entry and shows " - ". Format applies
        // to the date, and RawValue replaces the model's text.
        Assert.Equal(["Green", " - ", "2024 Mar 05", "as given"], cut.FindAll("input").Select(x => x.GetAttribute("value")));
    }

    [Fact]
    public void TreeView_CheckingANodeChecksItsChildren_ParentsFollow()
    {
        TreeNode a1 = new() { Name = "a1" }, a2 = new() { Name = "a2" }, b1 = new() { Name = "b1" };
        TreeNode a = new() { Name = "A", Children = [a1, a2] }, b = new() { Name = "B", Children = [b1] };
        var m = new Model { Tree = new() { Name = "All", Children = [a, b] } };
        var cut = Page(m, pg => pg.Input<ZennemexTreeView, TreeNode>(() => m.Tree));
        // A checkbox is found through the for attribute of the label that carries the node's name.
        var box = (string name) => cut.Find("#" + cut.FindAll("label").Single(x => x.TextContent == name).GetAttribute("for"));

        // The nodes' after-render work runs in the background, so each change is awaited through WaitForAssertion.
        box("A").Change(true);
        // Checking A checks both its children while B stays unchecked, so the root, with one
        // checked and one unchecked child, is indeterminate.
        cut.WaitForAssertion(() => Assert.Equal([CheckBoxState.Checked, CheckBoxState.Checked, CheckBoxState.Checked, CheckBoxState.Unchecked, CheckBoxState.Indeterminate],
            new[] { a1, a2, a, b, m.Tree }.Select(x => x.CheckState)));
        var rootId = cut.FindAll("label").Single(x => x.TextContent == "All").GetAttribute("for");
        // indeterminate is a DOM property with no HTML attribute, so the test waits up to 5000 ms
        // for the eval call that sets it on the root's checkbox.
        Assert.True(SpinWait.SpinUntil(() =>
        {
            try { return JSInterop.Invocations["eval"].Any(x => x.Arguments[0]!.ToString()!.EndsWith($"getElementById('{rootId}').indeterminate = true")); }
            catch (InvalidOperationException) { return false; } // the script calls come from the nodes' background tasks
        }, 5000));

        // Unchecking one of A's two children makes A indeterminate, and checking it again makes A
        // checked.
        box("a1").Change(false);
        cut.WaitForAssertion(() => Assert.Equal(CheckBoxState.Indeterminate, a.CheckState));

        box("a1").Change(true);
        cut.WaitForAssertion(() => Assert.Equal(CheckBoxState.Checked, a.CheckState));
        // Checking B while A is already checked leaves every branch checked, so the root turns
        // checked.
        box("B").Change(true);
        cut.WaitForAssertion(() => Assert.Equal([CheckBoxState.Checked, CheckBoxState.Checked], new[] { b1, m.Tree }.Select(x => x.CheckState)));
    }

    [Fact]
    public void CustomTreeView_ArrowShowsChildren_SelectingOneUnselectsItsSiblings()
    {
        TreeNode Leaf(string name) => new() { Name = name, Depth = 2 };
        // Depth and IsVisible are set by hand here: A and B start visible, while the leaves stay
        // hidden until their parent's arrow is clicked.
        TreeNode a = new() { Name = "A", Depth = 1, IsVisible = true, Children = [Leaf("a1"), Leaf("a2")] };
        TreeNode b = new() { Name = "B", Depth = 1, IsVisible = true, Children = [Leaf("b1")] };
        var m = new Model { Tree = new() { Name = "All", Children = [a, b] } };
        var cut = Page(m, pg => pg.Input<ZennemexCustomTreeView, TreeNode>(() => m.Tree));
        var node = (string name) => cut.FindAll("label").Single(x => x.TextContent == name).Closest(".tree-node")!;
        // Only nodes shown as d-flex count, so hidden children are left out.
        var shown = () => cut.FindAll(".tree-node.d-flex").Select(x => x.TextContent.Trim()).ToList();

        Assert.Equal(["A", "B"], shown());
        node("A").QuerySelector(".btn")!.Click();
        Assert.Equal(["A", "a1", "a2", "B"], shown());
        Assert.Contains("node-selected", node("A").ClassName);

        // Opening B is expected to close A's children and move the selection from A to B.
        node("B").QuerySelector(".btn")!.Click();
        Assert.Equal(["A", "B", "b1"], shown());
        Assert.DoesNotContain("node-selected", node("A").ClassName);
        Assert.Contains("node-selected", node("B").ClassName);

        // b1 is B's only child, so checking it makes B checked and, with A unchecked, the root
        // indeterminate. Unlike in the plain tree view, no wait is needed.
        cut.Find("#" + cut.FindAll("label").Single(x => x.TextContent == "b1").GetAttribute("for")).Change(true);
        Assert.Equal(CheckBoxState.Checked, b.CheckState);
        Assert.Equal(CheckBoxState.Indeterminate, m.Tree.CheckState);
    }

    [Fact]
    public void CalenderView_MonthGrid_PrevNext_DayContentAndClick()
    {
        var today = DateTime.Today;
        var first = new DateTime(today.Year, today.Month, 1);
        var clicked = new List<DateTime>();
        var months = new List<DateTime>();
        var cut = Render<ZennemexCalenderView>(p => p
            .Add(x => x.OnDayClick, d => clicked.Add(d))
            .Add(x => x.OnMonthChange, d => months.Add(d))
            .Add(x => x.DayInput, new Dictionary<DateTime, RenderFragment> { [first.AddDays(9)] = b => b.AddMarkupContent(0, "<span class=\"event\">Meeting</span>") }));
        var cells = () => cut.FindAll(".week-row > div");
        var title = () => cut.Find(".fs-140").TextContent;

        Assert.Equal(first.ToString("MMMM yyyy", CultureInfo.InvariantCulture), title());
        // The grid starts on Sunday, so the 1st sits at the index of its DayOfWeek. For a month
        // whose 1st is a Wednesday, offset is 3 and the 10th is cell 12.
        var offset = (int)first.DayOfWeek;
        // Blank cells are dropped and the event text removed, leaving the day numbers from 1 to
        // the month's last day in order.
        Assert.Equal(Enumerable.Range(1, DateTime.DaysInMonth(first.Year, first.Month)).Select(d => d.ToString()),
            cells().Select(x => x.TextContent).Where(x => x != "").Select(x => x.Replace("Meeting", "")));
        // Cells fill whole weeks of seven.
        Assert.Equal(0, cells().Count % 7);
        Assert.Equal("1", cells()[offset].TextContent);
        Assert.Equal("Meeting", cells()[offset + 9].QuerySelector(".event")!.TextContent);

        // Clicking the 10th's cell reports that date, which is the 1st plus nine days.
        cells()[offset + 9].Click();
        Assert.Equal([first.AddDays(9)], clicked);

        // The second button moves a month forward and the first a month back, so two back steps
        // from next month land on last month.
        cut.FindAll(".btn")[1].Click();
        Assert.Equal(first.AddMonths(1).ToString("MMMM yyyy", CultureInfo.InvariantCulture), title());
        cut.FindAll(".btn")[0].Click();
        cut.FindAll(".btn")[0].Click();
        Assert.Equal(first.AddMonths(-1).ToString("MMMM yyyy", CultureInfo.InvariantCulture), title());
        // OnMonthChange is expected once on the first render with the current month, then once for
        // each button click.
        Assert.Equal([today.Month, first.AddMonths(1).Month, today.Month, first.AddMonths(-1).Month], months.Select(x => x.Month));
    }
}
