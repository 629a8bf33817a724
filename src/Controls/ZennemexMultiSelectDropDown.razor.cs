/*
 * A Blazor form input that binds a List<TItem> to a list of ValueText entries shown in a Bootstrap
 * dropdown, where any number of entries can be checked. The DataSource setter and
 * OnInitializedAsync set each entry's Checked flag from the bound value. The render tree then
 * draws the selected entries as removable chips, a search box that narrows the list, and one
 * clickable row per entry. Both a row click and a chip's remove icon go through ClickItem, which
 * flips Checked, edits the value list in place, keeps an optional "All" entry (value -1) in step
 * and reports the change to the EditContext.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CalbeNex.Models;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using ZennemexNetShared.Services;
using System.Diagnostics.CodeAnalysis;

namespace CalbeNex.Controls
{
    public class ZennemexMultiSelectDropDown<TItem> : InputBase<List<TItem>>
    {
        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public bool ShowAllOption { get; set; }

        private List<ValueText> datasource = new List<ValueText>();

        [Parameter]
        [EditorRequired]
        public List<ValueText> DataSource
        {
            get { return datasource; }
            set
            {
                // A null assignment becomes an empty list. Any other list is kept by reference, so
                // the "All" entry and the Checked flags below are written into the caller's own
                // list and items.
                datasource = value ?? new List<ValueText>();

                // ShowAllOption is read at the moment this setter runs, so it only has an effect
                // if it already holds true. The FindIndex test stops a second "All" entry from
                // being inserted when the same list is assigned again.
                if (ShowAllOption)
                {
                    if (datasource.FindIndex(x => x.Value == -1) < 0)
                        datasource.Insert(0, new ValueText() { Value = -1, Text = "- All -" });
                }

                if (CurrentValue != null)
                {
                    // Syncs each entry's check mark with the bound value. For example, a value of
                    // [2] checks the entry whose Value is 2 and unchecks all the others.
                    datasource.ForEach(x => x.Checked = CurrentValue.IndexOf(x.Value) >= 0);
                }
            }
        }

        [Parameter]
        [EditorRequired]
        public Expression<Func<List<TItem>>> ValidationFor { get; set; }

        [Parameter]
        public bool HideErrorSpace { get; set; }

        [Parameter]
        public bool HideLabel { get; set; }

        [Parameter]
        public string Label { get; set; } = string.Empty;

        private string LabelCaption
        {
            get
            {
                if (Label != null && Label.Length > 0) return Label;

                // When no Label is given, the caption falls back to the DisplayAttribute Name on
                // the bound property, found by reflection from the model and field name taken from
                // ValueExpression. If there is no such attribute, the caption is "" and no label
                // is rendered.
                var display = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName)?.GetCustomAttribute<DisplayAttribute>(true);
                return display?.Name ?? "";
            }
        }

        private string SearchText = "";

        private List<ValueText> FilteredDataSource
        {
            get
            {
                // Trim only decides whether a filter applies; the match itself uses the untrimmed
                // text, upper-cased on both sides. For example, "ab" matches "Cab" but " ab" does
                // not.
                if (SearchText.Trim().Length > 0)
                    return DataSource.Where(x => (x.Text ?? "").ToUpper().IndexOf(SearchText.ToUpper()) >= 0).ToList();

                return DataSource;
            }
        }

        private string ValidationCssClass
        {
            get
            {
                // InputBase adds "invalid" to CssClass when the field has validation messages.
                // This maps it to the Bootstrap "is-invalid" class.
                return CssClass.Split(' ').Contains("invalid") ? "is-invalid" : "";
            }
        }

        private string HasTextCssClass
        {
            get
            {
                return CurrentValue != null && CurrentValue.Count > 0 ? "hastext" : "";
            }
        }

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
            // The class attribute is added after the caller's AdditionalAttributes, so a "class"
            // passed by the caller is replaced, not merged.
            builder.AddMultipleAttributes(8, AdditionalAttributes);
            builder.AddAttribute(9, "class", "form-control input-control dropdown-toggle " + HasTextCssClass + " " + ValidationCssClass);
            builder.AddAttribute(10, "data-bs-toggle", "dropdown");
            builder.AddAttribute(11, "aria-expanded", "false");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "d-flex align-items-center");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "d-flex flex-wrap flex-grow-1");
            builder.AddAttribute(16, "style", "min-height: 36px;");
            if (DataSource != null && DataSource.Count > 0 && CurrentValue != null && CurrentValue.Count > 0)
            {
                // Join keeps DataSource order, not selection order, and drops selected values that
                // have no matching entry. Keys are compared as objects, so matching relies on
                // Equals between the boxed values.
                var selected = DataSource.Join<ValueText, TItem, object, ValueText>(CurrentValue, p => p.Value, s => s, (p, s) => p);
                foreach (var item in selected)
                {
                    builder.AddContent(17, SelectedItems(item.Text, () => RemoveItem(item)));
                }
            }
            else
            {
                // An empty spacer stands in for the chips when nothing is selected, so the toggle
                // keeps its height.
                builder.AddMarkupContent(18, "<div class=\"p-2 m-1\"></div>");
            }
            builder.CloseElement();

            builder.AddMarkupContent(19, "<i class=\"fa-solid fa-caret-down pos-abs\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
            {
                builder.OpenElement(20, "label");
                builder.AddAttribute(21, "class", "form-control-label");
                builder.AddAttribute(22, "for", Id);
                builder.AddContent(23, LabelCaption);
                builder.CloseElement();
            }

            builder.OpenElement(24, "ul");
            builder.AddAttribute(25, "class", "dropdown-menu shadow-sm bg-light");

            builder.OpenElement(26, "li");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "search-item");
            builder.OpenElement(29, "input");
            builder.AddAttribute(30, "class", "form-control");
            builder.AddAttribute(31, "placeholder", "Search text...");
            builder.AddAttribute(32, "value", BindConverter.FormatValue(SearchText));
            // The binder together with SetUpdatesAttributeName makes each keystroke update
            // SearchText, which re-filters the rows rendered below on the next render.
            builder.AddAttribute(33, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchText = value, SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            foreach (var item in FilteredDataSource)
            {
                builder.OpenElement(34, "li");
                // Each row captures its own ValueText, so a click toggles that exact object.
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickItem(item)));

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "dropdown-item multiselect");

                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "d-flex multiselect-item");
                if (item.Checked.GetValueOrDefault())
                {
                    builder.AddMarkupContent(40, "<i class=\"fa fa-check me-2\"></i>");
                }

                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", " " + (item.Checked.GetValueOrDefault() ? "b-600" : ""));
                builder.AddContent(43, item.Text);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "pos-rel");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "invalid-feedback " + (!HideErrorSpace ? "pos-abs" : ""));
            // The validation message is bound to ValidationFor, separately from ValueExpression.
            // HideErrorSpace decides whether the message floats absolutely and how much padding is
            // reserved below it.
            builder.OpenComponent<ValidationMessage<List<TItem>>>(48);
            builder.AddAttribute(49, "For", ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", !HideErrorSpace ? "py-3" : "py-1");
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override Task OnInitializedAsync()
        {
            // A random id is generated once when none is given, and the label's "for" attribute
            // uses it.
            if (string.IsNullOrEmpty(Id))
                Id = GuidHelper.RandomNoHexString();

            // Resets every flag to null first, then re-derives the flags from CurrentValue. With
            // no bound value, all entries stay null, which GetValueOrDefault treats as unchecked.
            datasource.ForEach(x => x.Checked = null);
            if (CurrentValue != null)
            {
                datasource.ForEach(x => x.Checked = CurrentValue.IndexOf(x.Value) >= 0);
            }

            return base.OnInitializedAsync();
        }
        protected override bool TryParseValueFromString(string value, [MaybeNullWhen(false)] out List<TItem> result, [NotNullWhen(false)] out string? validationErrorMessage)
        {
            result = new List<TItem>();
            validationErrorMessage = "";
            return true;
        }

        protected override string? FormatValueAsString(List<TItem>? value)
        {
            // Value items are joined with commas, and a null list gives "".
            return string.Join(",", value ?? new List<TItem>());
        }

        protected void ClickItem(ValueText item)
        {
            // Starts an empty list on the first click, so the Add and Remove calls below have a
            // target.
            if (CurrentValue == null)
                CurrentValue = new List<TItem>();

            // The flag flips before the counting below, so the count already includes the clicked
            // entry's new state.
            item.Checked = !item.Checked.GetValueOrDefault();
            var isOverride = false;

            // "All" handling only applies when TItem is int and an entry with Value -1 exists. In
            // every other case, the click just adds or removes its own value.
            var allOption = typeof(TItem) != typeof(int) ? null : DataSource.Find(x => x.Value == -1);
            if (allOption != null)
            {
                if (item.Value == -1)
                {
                    // Clicking "All" empties the selection and unchecks the other entries. The
                    // general step further down then adds -1 if "All" became checked, leaving the
                    // value as [-1], or removes it, leaving it empty.
                    CurrentValue = new List<TItem>();
                    DataSource.ForEach(x => { if (x != item) x.Checked = false; });
                }
                else
                {
                    // Entries not checked (false, or still null) count here.
                    var uncheckedCount = DataSource.Count(x => x.Value != -1 && x.Checked != true);
                    if (uncheckedCount > 0)
                    {
                        // While some real entry is left unchecked, "All" cannot stay selected, so
                        // its flag and its -1 value are dropped.
                        allOption.Checked = false;
                        CurrentValue.Remove(allOption.Value);
                    }
                    else if (uncheckedCount == 0)
                    {
                        // Once no real entry is left unchecked, the value collapses to just [-1]
                        // and "All" is checked. isOverride stops the clicked entry itself from
                        // being added afterwards.
                        CurrentValue = new List<TItem>();
                        isOverride = true;
                        allOption.Checked = true;
                        // For example, with entries All, 1, 2 and value [1], clicking 2 leaves no
                        // real entry unchecked, so the value becomes [-1] and "All" is checked.
                        CurrentValue.Add(allOption.Value);
                    }
                }
            }

            if (!isOverride)
            {
                if (item.Checked.Value)
                    CurrentValue.Add(item.Value);
                else
                    CurrentValue.Remove(item.Value);
            }

            // Add and Remove change the list in place without going through the CurrentValue
            // setter, so the change is reported here and the field is marked changed for
            // validation.
            ValueChanged.InvokeAsync(this.Value);
            EditContext.NotifyFieldChanged(FieldIdentifier);
        }

        RenderFragment SelectedItems(string text, Action action)
        {
            // Builds one chip showing the entry text, with a remove icon whose click runs the
            // given action.
            return builder =>
            {
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "d-flex border rounded p-2 m-1");
                builder.OpenElement(54, "div");
                builder.AddContent(55, text);
                builder.CloseElement();
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "ps-2");
                builder.OpenElement(58, "i");
                builder.AddAttribute(59, "class", "fa fa-times cursor-pointer multiselectremove");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            };
        }

        private void RemoveItem(ValueText item)
        {
            // Removal reuses ClickItem, so the entry's flag flips and the "All" rules and change
            // notifications apply just as for a row click. StateHasChanged then re-renders the
            // chips.
            ClickItem(item);
            this.StateHasChanged();
        }
    }
}
