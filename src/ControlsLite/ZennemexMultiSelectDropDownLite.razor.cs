/*
 * Renders a Bootstrap dropdown for picking several entries from `DataSource`, binding the picks to
 * a `List<TItem>` value. Selected entries appear as removable chips, and the menu lists the
 * entries filtered by a search box. Selection is held in two places that must stay in step: the
 * `Checked` flag on each `ValueText`, and `CurrentValue`. The `DataSource` setter and
 * `OnInitializedAsync` derive the flags from `CurrentValue`, and `ClickItem` updates both.
 * Validation runs DataAnnotations on the bound property after every click, and also when the
 * injected trigger service calls the callback registered at initialization and removed in
 * `Dispose`.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CalbeNex.Models;
using ZennemexNetShared.Services;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace CalbeNex.ControlsLite;

public class ZennemexMultiSelectDropDownLite<TItem> : InputBase<List<TItem>>, IDisposable
{
    [Parameter] public string Id { get; set; }
    public List<ValueText> datasource = [];
    /// <summary>
    /// A null list becomes empty. Each entry's `Checked` is set to whether its value is in
    /// `CurrentValue`, so unmatched entries get false; while `CurrentValue` is null, the existing
    /// flags stay as they are.
    /// </summary>
    [Parameter] [EditorRequired] public List<ValueText> DataSource { get => datasource; set { datasource = value??new(); if(CurrentValue != null) datasource.ForEach(x => { x.Checked = CurrentValue.IndexOf(x.Value) >= 0; }); }
    }
    [Parameter] public string Label { get; set; } = string.Empty;
    /// <summary>
    /// Falls back from `Label` to the `DisplayAttribute` name on the bound property, then to "".
    /// For example, a property with `[Display(Name="Tags")]` and no `Label` gives "Tags".
    /// </summary>
    private string LabelCaption
    {
        get
        {
            if (Label != null && Label.Length > 0)
            {
                return Label;
            }
            else
            {
                var member = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName);
                var display = member?.GetCustomAttribute<DisplayAttribute>(true);
                if (display != null)
                {
                    return display.Name ?? "";
                }
                else
                {
                    return "";
                }
            }
        }
    }
    [Parameter] public bool HideErrorSpace { get; set; } = true;
    /// <summary>
    /// Defaults to true, so the label renders only when a caller sets this to false.
    /// </summary>
    [Parameter] public bool HideLabel { get; set; } = true;
    private string SearchText = "";
    /// <summary>
    /// The match is a case-insensitive substring test through `ToUpper`. Trimming only decides
    /// whether to filter, so "ap" matches "Apple" and "Grape", but " ap" needs the space in the
    /// text.
    /// </summary>
    private List<ValueText> FilteredDataSource =>
            (SearchText.Trim().Length > 0
                        ? DataSource.Where(x => (x.Text ?? "").ToUpper().IndexOf(SearchText.ToUpper()) >= 0).ToList()
                        : DataSource);
    /// <summary>
    /// InputBase's classes include "invalid" (e.g. "modified invalid") from the EditContext. It is
    /// mapped to the Bootstrap "is-invalid" class.
    /// </summary>
    private string ValidationCssClass => CssClass.Split(' ').Contains("invalid") ? "is-invalid" : "";
    /// <summary>
    /// Non-empty when at least one value is selected.
    /// </summary>
    private string HasTextCssClass =>
            (CurrentValue == null || CurrentValue.Count<= 0)
                   ? "": "hastext";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-control-wrapper");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pos-rel control");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dropdown multiselect-dropdown");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "readonly");
        // Attributes added later win over earlier ones with the same name, so the `class` at
        // sequence 9 replaces any `class` passed through `AdditionalAttributes`.
        builder.AddMultipleAttributes(8, AdditionalAttributes);
        builder.AddAttribute(9, "class", "form-control input-control dropdown-toggle " + HasTextCssClass + " " + ValidationCssClass);
        builder.AddAttribute(10, "data-bs-toggle", "dropdown");
        builder.AddAttribute(11, "aria-expanded", "false");
        builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "d-flex align-items-center");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "d-flex flex-wrap flex-grow-1");
        builder.AddAttribute(17, "style", "min-height: 36px;");
        if (DataSource != null && DataSource.Count > 0 && CurrentValue != null && CurrentValue.Count > 0)
        {
            // The join yields chips in `DataSource` order, only for values present in both lists.
            // A selected value absent from `DataSource` gets no chip.
            foreach (var item in DataSource.Join<ValueText, TItem, object, ValueText>(CurrentValue, p => p.Value, s => s, (p, s) => p))
            {
                builder.AddContent(18, SelectedItems(item.Text, () => RemoveItem(item)));
            }
        }
        else
        {
            // An empty box keeps the toggle's height when nothing is selected.
            builder.AddMarkupContent(19, "<div class=\"p-2 m-1\"></div>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(20, "<i class=\"fa-solid fa-caret-down pos-abs\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
        {
            builder.OpenElement(21, "label");
            builder.AddAttribute(22, "class", "form-control-label");
            builder.AddAttribute(23, "for", Id);
            builder.AddContent(24, LabelCaption);
            builder.CloseElement();
        }
        builder.OpenElement(25, "ul");
        builder.AddAttribute(26, "class", "dropdown-menu shadow-sm bg-light");
        builder.OpenElement(27, "li");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "search-item");
        builder.OpenElement(30, "input");
        builder.AddAttribute(31, "class", "form-control");
        builder.AddAttribute(32, "placeholder", "Search text...");
        // With the binder below, each keystroke stores the text and re-renders, which re-filters
        // the menu. `SetUpdatesAttributeName` marks `value` as updated by that event.
        builder.AddAttribute(33, "value", BindConverter.FormatValue(SearchText));
        builder.AddAttribute(34, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchText = value, SearchText));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Clicking a row toggles that entry through `ClickItem`. Checked rows get a check icon and
        // the `b-600` class.
        foreach (var item in FilteredDataSource)
        {
            builder.OpenElement(35, "li");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickItem(item)));
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "dropdown-item multiselect");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "d-flex multiselect-item");
            if (item.Checked == true)
            {
                builder.AddMarkupContent(41, "<i class=\"fa fa-check me-2\"></i>");
            }
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", " " + (item.Checked == true ? "b-600" : ""));
            builder.AddContent(44, item.Text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "pos-rel");
        builder.OpenElement(47, "div");
        // When `HideErrorSpace` is false, the message is positioned absolutely and the `py-3`
        // spacer below reserves its room.
        builder.AddAttribute(48, "class", "invalid-feedback " + (!HideErrorSpace ? "pos-abs" : ""));
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "validation-message");
        // This is set only by `validateInput`; null renders nothing.
        builder.AddContent(51, validationMessage);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", !HideErrorSpace ? "py-3" : "py-1");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// `CurrentValue` is read from the compiled `ValueExpression`. All flags are first reset to
    /// null, then set from that list; `ClickItem` treats null as unchecked.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(Id))
        {
            Id = GuidHelper.RandomNoHexString();
        }
        if (ValueExpression != null)
        {
            CurrentValue = ValueExpression.Compile().Invoke();
        }
        zennemexValidationTriggerService?.RegisterChildFunction(ValidateInput);
        datasource.ForEach(x => { x.Checked = null; });
        if (CurrentValue != null)
            datasource.ForEach(x => { x.Checked = CurrentValue.IndexOf(x.Value) >= 0; });
        return base.OnInitializedAsync();

    }
    /// <summary>
    /// Returns success with an empty list whatever the input is.
    /// </summary>
    protected override bool TryParseValueFromString(string value, [MaybeNullWhen(false)] out List<TItem> result, [NotNullWhen(false)] out string? validationErrorMessage)
    {
        result = new List<TItem>();
        validationErrorMessage = "";
        return true;
    }

    /// <summary>
    /// The argument is ignored and `Value`'s `ToString` is joined on its own; a null `Value` gives
    /// "".
    /// </summary>
    protected override string FormatValueAsString(List<TItem> value)
    {
        return string.Join(",", new string[] { this.Value?.ToString() });
    }
    /// <summary>
    /// Example with entries -1 ("all"), 1 and 2, and [1] selected. Clicking 2 leaves no unchecked
    /// entry, so the value collapses to [-1]. Clicking 1 then checks it and finds 2 unchecked, so
    /// "all" is unchecked and removed, giving [1].
    /// </summary>
    protected void ClickItem(ValueText item)
    {
        if (CurrentValue == null) { CurrentValue = new List<TItem>(); }
        item.Checked = !(item.Checked ?? false);
        var collapsedToAll = false;
        // The "all" handling applies only when `TItem` is int and an entry with value -1 exists.
        var allItem = typeof(TItem) == typeof(int)? DataSource.Find(x => x.Value == -1):null;
        if (allItem != null)
        {
            if (item.Value == -1)
            {
                // Picking "all" discards every other selected value and check. The block below then
                // adds or removes the "all" value itself according to its toggled flag.
                CurrentValue = new List<TItem>();
                DataSource.ForEach(x => { if (x != item) x.Checked = false; });
            }
            else
            {
                // This counts non-"all" entries that are not checked (false, or still null). Zero
                // means the selection is complete, so it collapses to the single "all" value.
                int uncheckedCount = DataSource.Count(x => x.Value != -1 && x.Checked != true);
                if (uncheckedCount > 0)
                {
                    allItem.Checked = false;
                    CurrentValue.Remove(allItem.Value);
                }
                else if(uncheckedCount == 0)
                {
                    CurrentValue = new List<TItem>();
                    DataSource.ForEach(x => x.Checked = x == allItem);
                    collapsedToAll = true;
                    CurrentValue.Add(allItem.Value);
                }
            }
        }
        // After a collapse, the clicked value is already covered by "all" and must not be added as
        // well.
        if (!collapsedToAll)
        {
            if (item.Checked == true)
            {
                CurrentValue.Add(item.Value);
            }
            else
            {
                CurrentValue.Remove(item.Value);
            }
        }
        // Add and Remove mutate the list in place, which `InputBase` cannot detect. So the change
        // is announced here and the `EditContext` is notified explicitly.
        ValueChanged.InvokeAsync(this.Value);
        EditContext?.NotifyFieldChanged(FieldIdentifier);
        validateInput();
    }
    /// <summary>
    /// Builds one chip whose close icon runs `action`. It has its own sequence numbering because it
    /// is a separate fragment.
    /// </summary>
    RenderFragment SelectedItems(string text, Action action) => (builder) =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex border rounded p-2 m-1");
        builder.OpenElement(2, "div");
        builder.AddContent(3, text);
        builder.CloseElement();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ps-2");
        builder.OpenElement(6, "i");
        builder.AddAttribute(7, "class", "fa fa-times cursor-pointer multiselectremove");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };
    /// <summary>
    /// This is a toggle, so it removes only because chips are shown for checked values.
    /// </summary>
    private void RemoveItem(ValueText item)
    { ClickItem(item); }
    private void HandleInput(ChangeEventArgs e)
    {
        ClickItem((ValueText)e.Value);
        validateInput();
    }
    [Inject] private ZennemexValidationTriggerService zennemexValidationTriggerService { get; set; }
    /// <summary>
    /// Called by the trigger service with a model instance. It validates only when that instance is
    /// the same reference as this field's model.
    /// </summary>
    private void ValidateInput(object item)
    {
        if (item == FieldIdentifier.Model)
        { validateInput(); }
    }
    private string validationMessage;
    /// <summary>
    /// Runs DataAnnotations against the current list and keeps the first error in a local message.
    /// This message is separate from the `EditContext` messages that drive `ValidationCssClass`.
    /// With no field name it skips validation but still re-renders.
    /// </summary>
    private void validateInput()
    {
        var results = new List<ValidationResult>();
        var FieldName = FieldIdentifier.FieldName;
        if (!string.IsNullOrEmpty(FieldName))
        {
            var context = new ValidationContext(FieldIdentifier.Model) { MemberName = FieldName };
            if (Validator.TryValidateProperty(this.CurrentValue, context, results))
            {
                validationMessage = null;
            }
            else
            {
                validationMessage = results.FirstOrDefault()?.ErrorMessage;
            }
        }
        this.StateHasChanged();
    }

    /// <summary>
    /// Unregisters the callback added in `OnInitializedAsync`, so the service stops calling this
    /// component after disposal.
    /// </summary>
    public void Dispose()
    {
        zennemexValidationTriggerService?.DeRegisterChildFunction(ValidateInput);
    }
}
