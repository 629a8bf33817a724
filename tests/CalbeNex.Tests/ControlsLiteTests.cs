/*
 * Renders the lite inputs inside FormPage with bUnit and checks the values they write. It also
 * checks the validation messages they show when edited or when ZennemexValidationTriggerService is
 * triggered, and how the multi-select collapses to its All entry. Row gives each field one
 * data-annotation rule with its own message, so the shown messages can be compared in render
 * order.
 */
using System.ComponentModel.DataAnnotations;
using CalbeNex.ControlsLite;
using CalbeNex.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace CalbeNex.Tests.Controls;

public class ControlsLiteTests : BunitContext
{
    class Row
    {
        [Required(ErrorMessage = "Name is required")] public string? Name { get; set; }
        [Required(ErrorMessage = "Notes are required")] public string? Notes { get; set; }
        /// <summary>
        /// A Range from true to true makes false invalid, so an unchecked or unpicked bool fails.
        /// </summary>
        [Range(typeof(bool), "true", "true", ErrorMessage = "Must be active")] public bool IsActive { get; set; }
        /// <summary>
        /// The default 0 fails this range, so a category must be picked.
        /// </summary>
        [Range(1, int.MaxValue, ErrorMessage = "Pick a category")] public int CategoryId { get; set; }
        [MinLength(1, ErrorMessage = "Pick a tag")] public List<int> TagIds { get; set; } = new();
        [Range(typeof(bool), "true", "true", ErrorMessage = "Must be urgent")] public bool IsUrgent { get; set; }
    }

    class Order
    {
        public int Quantity { get; set; } = 5;
        public int Count { get; set; } = 3;
        public DateTime? OrderDate { get; set; } = new DateTime(2024, 3, 5);
    }

    /// <summary>
    /// It is registered as a singleton, so GetRequiredService hands each test one instance for the
    /// whole render.
    /// </summary>
    public ControlsLiteTests() => Services.AddSingleton<ZennemexValidationTriggerService>();

    [Fact]
    public void LiteInputs_SetTheirValues_AndShowTheFirstValidationMessageOnInputAndOnTrigger()
    {
        var row = new Row();
        // Each entry has a Value and a Text, and the clicks below pick entries by their Text.
        List<ValueText> categories = [new() { Value = 1, Text = "Tools" }, new() { Value = 2, Text = "Toys" }];
        List<ValueText> tags = [new() { Value = 1, Text = "New" }, new() { Value = 2, Text = "Sale" }];
        // As the inline page places them: the form's model is the page's, each input binds a field of its row.
        var cut = Render<FormPage>(p => p.Add(x => x.Model, new object()).Add(x => x.Body, pg => b =>
        {
            b.AddContent(0, pg.Bind<ZennemexTextBoxLite<string>, string?>(() => row.Name));
            b.AddContent(1, pg.Bind<ZennemexTextAreaLite<string>, string?>(() => row.Notes));
            b.AddContent(2, pg.Bind<ZennemexCheckBoxLite, bool>(() => row.IsActive));
            b.AddContent(3, pg.Bind<ZennemexDropDownLite<int>, int>(() => row.CategoryId, ("DataSource", categories)));
            b.AddContent(4, pg.Bind<ZennemexMultiSelectDropDownLite<int>, List<int>>(() => row.TagIds, ("DataSource", tags)));
            b.AddContent(5, pg.Input<ZennemexRadioButtonLite, bool>(() => row.IsUrgent));
        }));
        var trigger = Services.GetRequiredService<ZennemexValidationTriggerService>();
        var messages = () => cut.FindAll(".validation-message").Select(x => x.TextContent.Trim()).Where(x => x != "").ToArray();
        var li = (string text) => cut.FindAll("li").Single(x => x.TextContent.Trim() == text);

        // The inputs are expected to answer only a trigger for the row they are bound to, so
        // another Row instance shows nothing.
        cut.InvokeAsync(() => trigger.TriggerChildFunction(new Row()));
        Assert.Empty(messages());
        cut.InvokeAsync(() => trigger.TriggerChildFunction(row));
        // The radio button, placed with Input rather than Bind, adds no message here; its message
        // shows only after a change, as at the end of this test.
        Assert.Equal(["Name is required", "Notes are required", "Must be active", "Pick a category", "Pick a tag"], messages());

        // The :not([readonly]) filter picks the editable text box and passes over readonly inputs
        // that also carry form-control.
        cut.Find("input.form-control:not([readonly])").Input("Lamp");
        cut.Find("textarea").Input("Soft light");
        // Each message goes as soon as its field turns valid, on input and without a new trigger.
        Assert.Equal(["Must be active", "Pick a category", "Pick a tag"], messages());
        cut.Find("input[type=checkbox]").Change(true);
        Assert.Equal(["Pick a category", "Pick a tag"], messages());
        // Toys has Value 2, so CategoryId becomes 2 and the dropdown's toggle later shows Toys.
        li("Toys").Click();
        Assert.Equal(["Pick a tag"], messages());
        li("Sale").Click();
        Assert.Empty(messages());
        cut.Find("input[value=true]").Change("true");
        Assert.Equal(("Lamp", "Soft light", true, 2, true), (row.Name, row.Notes, row.IsActive, row.CategoryId, row.IsUrgent));
        Assert.Equal([2], row.TagIds);
        Assert.Equal("Toys", cut.Find("input.dropdown-toggle").GetAttribute("value"));
        Assert.Equal("Sale", cut.Find("div.dropdown-toggle .border").TextContent.Trim());

        cut.InvokeAsync(() => trigger.TriggerChildFunction(row));
        Assert.Empty(messages());

        // Emptying the name and picking No bring back exactly those two messages, with the name's
        // first because it renders first.
        cut.Find("input.form-control:not([readonly])").Input("");
        cut.Find("input[value=false]").Change("false");
        Assert.Equal(["Name is required", "Must be urgent"], messages());
    }

    [Fact]
    public void MultiSelectLite_AllCollapsesOnlyWhenEveryEntryIsPicked()
    {
        // TagIds starts null, and New and Sale are every entry besides All (Value -1). Picking
        // both collapses the value to [-1], and picking New again from there leaves just [1].
        var row = new Row { TagIds = null! };
        List<ValueText> tags = [new() { Value = -1, Text = "- All -" }, new() { Value = 1, Text = "New" }, new() { Value = 2, Text = "Sale" }];
        var cut = Render<FormPage>(p => p.Add(x => x.Model, row).Add(x => x.Body, pg =>
            pg.Bind<ZennemexMultiSelectDropDownLite<int>, List<int>>(() => row.TagIds, ("DataSource", tags))));
        var li = (string text) => cut.FindAll("li").Single(x => x.TextContent.Trim() == text);

        li("New").Click();
        Assert.Equal([1], row.TagIds);
        li("Sale").Click();
        Assert.Equal([-1], row.TagIds);
        li("New").Click();
        Assert.Equal([1], row.TagIds);
    }

    [Fact]
    public void LiteInputs_MarkAnEditedInvalidField_IsInvalid()
    {
        var row = new Row();
        var cut = Render<FormPage>(p => p.Add(x => x.Model, row).Add(x => x.Body, pg => b =>
        {
            b.AddContent(0, pg.Bind<ZennemexTextBoxLite<string>, string?>(() => row.Name));
            b.AddContent(1, pg.Bind<ZennemexTextAreaLite<string>, string?>(() => row.Notes));
            b.AddContent(2, pg.Input<ZennemexRadioButtonLite, bool>(() => row.IsUrgent));
        }));

        // Each field is edited to an invalid value: the texts are emptied and the radio button is
        // set to true and then back to false.
        cut.Find("input.form-control").Input("");
        cut.Find("textarea").Input("");
        cut.Find("input[value=true]").Change("true");
        cut.Find("input[value=false]").Change("false");
        Assert.Contains("is-invalid", cut.Find("input.form-control").ClassName);
        Assert.Contains("is-invalid", cut.Find("textarea").ClassName);
        // Two .form-check elements carry is-invalid, and both are expected here from the one radio
        // button.
        Assert.Equal(2, cut.FindAll(".form-check.is-invalid").Count);
    }

    [Fact]
    public void TextLite_NumberFieldsClearWithAParseError_AndNullableDatesShowAsDates()
    {
        var order = new Order();
        var cut = Render<FormPage>(p => p.Add(x => x.Model, order).Add(x => x.Body, pg => b =>
        {
            b.AddContent(0, pg.Bind<ZennemexTextBoxLite<int>, int>(() => order.Quantity));
            b.AddContent(1, pg.Bind<ZennemexTextAreaLite<int>, int>(() => order.Count));
            b.AddContent(2, pg.Bind<ZennemexTextBoxLite<DateTime?>, DateTime?>(() => order.OrderDate));
        }));

        // Empty text in the int box and x in the int area leave the model at 5 and 3, and the
        // EditContext holds a not-valid message for each.
        cut.Find("input[type=number]").Input("");
        cut.Find("textarea").Input("x");
        Assert.Equal((5, 3), (order.Quantity, order.Count));
        Assert.Equal(["The Quantity field is not valid.", "The Count field is not valid."],
            cut.FindComponent<EditForm>().Instance.EditContext!.GetValidationMessages());
        // A nullable DateTime is shown as a date input with its value in yyyy-MM-dd form.
        Assert.Equal("2024-03-05", cut.Find("input[type=date]").GetAttribute("value"));
    }

    [Fact]
    public void MultiSelectLite_ChecksFollowTheValue_WhenAllIsPickedOrCollapsedTo()
    {
        var row = new Row { TagIds = [1] };
        List<ValueText> tags = [new() { Value = -1, Text = "- All -" }, new() { Value = 1, Text = "New" }, new() { Value = 2, Text = "Sale" }];
        // Rendered alone, so nothing re-renders it with its DataSource after a pick.
        var cut = Render<ZennemexMultiSelectDropDownLite<int>>(p => p.Add(x => x.Value, row.TagIds).Add(x => x.DataSource, tags)
            .Add(x => x.ValueChanged, v => row.TagIds = v).Add(x => x.ValueExpression, () => row.TagIds));
        var li = (string text) => cut.FindAll("li").Single(x => x.TextContent.Trim() == text);
        var checkedTexts = () => cut.FindAll("li:has(.fa-check)").Select(x => x.TextContent.Trim()).ToArray();

        // Picking All from [1] leaves only All checked. New and Sale then collapse the value to
        // [-1], again with All alone checked, and a further Sale pick yields [2].
        li("- All -").Click();
        Assert.Equal(["- All -"], checkedTexts());
        li("New").Click();
        li("Sale").Click();
        Assert.Equal([-1], row.TagIds);
        Assert.Equal(["- All -"], checkedTexts());
        li("Sale").Click();
        Assert.Equal([2], row.TagIds);
    }

    [Fact]
    public void RadioButtonLite_RaisesValueChangedOncePerClick()
    {
        var row = new Row();
        var changes = new List<bool>();
        var cut = Render<FormPage>(p => p.Add(x => x.Model, row).Add(x => x.Body, pg => b =>
        {
            // ValueChanged is wired by hand to a list, so the test can count the callbacks that
            // one change raises.
            b.OpenComponent<ZennemexRadioButtonLite>(0);
            b.AddAttribute(1, "ValueChanged", EventCallback.Factory.Create<bool>(pg, changes.Add));
            b.AddAttribute(2, "ValueExpression", (System.Linq.Expressions.Expression<Func<bool>>)(() => row.IsUrgent));
            b.AddAttribute(3, "ValidationFor", (System.Linq.Expressions.Expression<Func<bool>>)(() => row.IsUrgent));
            b.CloseComponent();
        }));

        cut.Find("input[value=true]").Change("true");
        Assert.Equal([true], changes);
    }
}
