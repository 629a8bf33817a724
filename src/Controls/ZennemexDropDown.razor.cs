/*
 * Renders a read-only text box that opens a searchable drop-down of ValueText options and stores
 * the picked option's Value into a bound form field of type TItem. When DataSource is assigned,
 * optional "None" and "All" entries are put at its head. Each render lists only the options
 * matching SearchText. Clicking an option runs ClickItem, which converts its Value to TItem, sets
 * CurrentValue and then raises OnValueChange. The box shows the Text of the option equal to the
 * current value, and a ValidationMessage for ValidationFor is rendered below.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CalbeNex.Models;
using ZennemexNetShared.Services;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;

namespace CalbeNex.Controls
{
    /// <summary>
    /// Inherits from InputBase, which supplies CurrentValue, CurrentValueAsString, CssClass,
    /// AdditionalAttributes and FieldIdentifier for the bound field.
    /// </summary>
    public class ZennemexDropDown<TItem> : InputBase<TItem>
    {
        #region Parameters

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public string Label { get; set; } = string.Empty;

        [Parameter]
        [EditorRequired]
        public List<ValueText> DataSource
        {
            get { return datasource; }
            set
            {
                // A null list becomes an empty one; otherwise the extra entries are inserted into
                // the very list instance the parent passed in.
                datasource = value ?? new();

                // ShowAllOption and ShowNoneOption are read when DataSource is assigned, so they
                // only take effect if they already hold their values at that moment.
                if (ShowAllOption)
                {
                    // Values are compared at run time through dynamic, and the lookup stops a
                    // second "All" entry from being added when the same list is assigned again.
                    if (datasource.FindIndex(x => x.Value == (dynamic)(-1)) < 0)
                        datasource.Insert(0, new ValueText { Value = -1, Text = "- All -" });
                }

                if (ShowNoneOption)
                {
                    // dv is TItem's default, e.g. 0 for int or null for int?; inserting it at
                    // index 0 puts "None" ahead of "All".
                    TItem dv = default;
                    if (datasource.FindIndex(x => x.Value == (dynamic)dv) < 0)
                        datasource.Insert(0, new ValueText { Value = dv, Text = "- None -" });
                }
            }
        }

        private List<ValueText> datasource = new();

        [Parameter]
        public ValueText SelectedItem { get; set; }

        [Parameter]
        [EditorRequired]
        public Expression<Func<TItem>> ValidationFor { get; set; }

        [Parameter]
        public bool HideErrorSpace { get; set; } = false;

        [Parameter]
        public bool IsDisabled { get; set; } = false;

        [Parameter]
        public bool HideLabel { get; set; } = false;

        [Parameter]
        public bool ShowAllOption { get; set; } = false;

        [Parameter]
        public bool ShowNoneOption { get; set; } = false;

        [Parameter]
        public string DropDownMenuStyles { get; set; } = "";

        [Parameter]
        public EventCallback OnValueChange { get; set; }

        #endregion

        #region Field

        /// <summary>
        /// Bound to the search box; it is not cleared after an option is chosen.
        /// </summary>
        private string SearchText = "";

        /// <summary>
        /// Gets the label caption displayed when DataAnnotationsValidator is used on the forms
        /// </summary>
        private string LabelCaption
        {
            get
            {
                if (Label != null && Label.Length > 0)
                    return Label;

                // With no Label set, the caption comes from the Display attribute on the model
                // property the field expression points to, or is empty.
                System.Reflection.PropertyInfo property = FieldIdentifier.Model.GetType()
                    .GetProperty(FieldIdentifier.FieldName);
                System.ComponentModel.DataAnnotations.DisplayAttribute displayAttribute = property?
                    .GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>(true);

                return displayAttribute?.Name ?? "";
            }
        }

        private IEnumerable<ValueText> FilteredDataSource
        {
            get
            {
                // A whitespace-only search lists everything; otherwise the match is a
                // case-insensitive substring test, so "ab" matches "Cab".
                if (SearchText.Trim().Length > 0)
                    return DataSource.Where(x => (x.Text ?? "").ToUpper().IndexOf(SearchText.ToUpper()) >= 0);

                return DataSource;
            }
        }

        /// <summary>
        /// InputBase's CssClass contains "invalid" when the field has validation messages, which
        /// maps to the "is-invalid" class used by the markup.
        /// </summary>
        private string ValidationCssClass => CssClass.Split(' ').Contains("invalid") ? "is-invalid" : "";

        /// <summary>
        /// Becomes "hastext" only when FormatValueAsString found a matching option with non-empty
        /// text.
        /// </summary>
        private string HasTextCssClass => (CurrentValueAsString ?? "").Length > 0 ? "hastext" : "";

        #endregion

        #region Methods

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-control-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pos-rel control");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "dropdown");

            builder.OpenElement(6, "input");
            builder.AddAttribute(43, "id", Id);
            builder.AddAttribute(7, "readonly", true);
            // Added after id and readonly, so matching keys in AdditionalAttributes replace those
            // two, while the class set next overrides any class passed in.
            builder.AddMultipleAttributes(8, AdditionalAttributes);
            builder.AddAttribute(9, "class", "form-control input-control dropdown-toggle " + HasTextCssClass + " " + ValidationCssClass + " " + (IsDisabled ? "disabled" : ""));
            builder.AddAttribute(10, "data-bs-toggle", "dropdown");
            builder.AddAttribute(11, "aria-expanded", "false");
            builder.AddAttribute(12, "value", BindConverter.FormatValue(CurrentValueAsString));
            // A value coming through this binder goes through TryParseValueFromString via
            // CurrentValueAsString.
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => { CurrentValueAsString = value; }, CurrentValueAsString));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            // When disabled, neither the caret nor the option list is rendered, so nothing can be
            // picked.
            if (!IsDisabled)
                builder.AddMarkupContent(14, "<i class=\"fa-solid fa-caret-down pos-abs\"></i>");

            if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
            {
                builder.OpenElement(15, "label");
                builder.AddAttribute(16, "class", "form-control-label");
                builder.AddAttribute(17, "for", Id);
                builder.AddContent(18, LabelCaption);
                builder.CloseElement();
            }

            if (!IsDisabled)
            {
                builder.OpenElement(19, "ul");
                builder.AddAttribute(20, "class", "dropdown-menu shadow-sm bg-light");
                builder.AddAttribute(21, "style", DropDownMenuStyles);

                builder.OpenElement(22, "li");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "search-item");
                builder.OpenElement(25, "input");
                builder.AddAttribute(26, "class", "form-control");
                builder.AddAttribute(27, "placeholder", "Search text...");
                builder.AddAttribute(28, "value", BindConverter.FormatValue(SearchText));
                // Each keystroke updates SearchText and re-renders, which re-filters the options
                // below.
                builder.AddAttribute(29, "oninput", EventCallback.Factory.CreateBinder(this, value => { SearchText = value; }, SearchText));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                foreach (ValueText item in FilteredDataSource)
                {
                    builder.OpenElement(30, "li");
                    // Each iteration's item is captured separately, so every row passes its own
                    // option to ClickItem.
                    builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickItem(item)));
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "dropdown-item");
                    // HtmlText, when present, is emitted as raw markup instead of the plain Text.
                    if (item.HtmlText != null)
                        builder.AddContent(34, (MarkupString)item.HtmlText);
                    else
                        builder.AddContent(34, item.Text ?? "");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "pos-rel");
            builder.OpenElement(37, "div");
            // Without HideErrorSpace the message is absolutely positioned and a taller spacer
            // reserves room for it.
            builder.AddAttribute(38, "class", "invalid-feedback " + (!HideErrorSpace ? "pos-abs" : ""));
            builder.OpenComponent<ValidationMessage<TItem>>(39);
            builder.AddAttribute(40, "For", ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", !HideErrorSpace ? "py-3" : "py-1");
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override Task OnInitializedAsync()
        {
            // A generated Id keeps the label's "for" linked to this input when none is given.
            if (string.IsNullOrEmpty(Id))
                Id = GuidHelper.RandomNoHexString();

            return base.OnInitializedAsync();
        }

        /// <summary> 
        /// Parses a string to create an instance of type <typeparam name="TItem"></typeparam>. Derived classes can override this to change how 
        /// <see cref="CurrentValueAsString" /> interprets incoming values.
        /// </summary> 
        /// <param name="value">The string value to be parsed.</param> 
        /// <param name="result">An instance of <typeparam name="TItem"></typeparam>.</param> 
        /// <param name="validationErrorMessage">If the value could not be parsed, provides a validation error message.</param> 
        /// <returns>True if the value could be parsed; otherwise false.</returns>       
        protected override bool TryParseValueFromString(string value, [MaybeNullWhen(false)] out TItem result,
            [NotNullWhen(false)] out string validationErrorMessage)
        {
            // A null string gives default, and any conversion error also gives default; the method
            // returns true with an empty message in every case, so parsing never reports a
            // validation error.
            try
            {
                if (value == null)
                    result = default;
                else
                {
                    // Convert.ChangeType cannot target Nullable<T>, so for int? the conversion
                    // targets int.
                    Type targetType = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
                    result = (TItem)Convert.ChangeType(value, targetType);
                }
            }
            catch
            {
                result = default;
            }

            validationErrorMessage = "";
            return true;
        }

        protected async void ClickItem(ValueText item)
        {
            // The same nullable unwrapping as in parsing lets a Value stored as, say, a long or
            // "5" become an int for an int? field.
            Type targetType = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);

            // Setting CurrentValue through InputBase updates the bound value and notifies the
            // EditContext before OnValueChange is raised.
            if (item.Value != null)
                CurrentValue = (TItem)Convert.ChangeType(item.Value, targetType);
            else
                CurrentValue = item.Value;

            await OnValueChange.InvokeAsync();
        }

        /// <summary>
        /// Finds the text for a value by run-time equality with each option's Value; with no match
        /// the box shows an empty string.
        /// </summary>
        protected override string FormatValueAsString(TItem value)
              => DataSource.Find(x => x.Value == (dynamic)value)?.Text ?? "";

        #endregion
    }
}
