/*
 * Renders a labelled form input bound through InputBase, picking the HTML input type from TItem
 * and converting between the typed value and the text in the box. OnInitializedAsync sets Id and
 * Type before the first render, and BuildRenderTree, FormatValueAsString and the label all read
 * them. Typed text goes through the oninput or onchange binder into CurrentValueAsString.
 * InputBase then parses it with TryParseValueFromString before it updates the bound value and the
 * edit context. A ValidationMessage for ValidationFor is placed under the input.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using ZennemexNetShared.Services;

namespace CalbeNex.Controls
{
    #region code
    #region code Blazor
        #region code Blazor TextBox
            #region code Blazor TextBox 2024-11-05
    public class ZennemexTextBox<TItem> : InputBase<TItem>
    {
        /// <summary>
        /// Passed as For to the ValidationMessage under the input. Parse errors are stored against
        /// the FieldIdentifier taken from the value binding, so this should name the same property
        /// for those errors to appear.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public Expression<Func<TItem>> ValidationFor { get; set; }

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public bool IsDisabled { get; set; }

        [Parameter]
        public bool HideErrorSpace { get; set; }

        [Parameter]
        public bool HideLabel { get; set; }

        /// <summary>
        /// Raised without arguments, and only from the change event of non-number inputs. Number
        /// inputs never raise it.
        /// </summary>
        [Parameter]
        public EventCallback OnValueChange { get; set; }

        [Parameter]
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Can be overwritten in OnInitializedAsync. Exact int and decimal force "number", and
        /// DateTime fields force "date" unless Type is already date, datetime-local or month.
        /// </summary>
        [Parameter]
        public string Type { get; set; } = "text";

        /// <summary>
        /// When Label is empty, falls back to the Display name of the bound property, found by
        /// reflection on the model's runtime type. A missing property, attribute or name gives an
        /// empty caption, which hides the label.
        /// </summary>
        private string LabelCaption
        {
            get
            {
                if (Label != null && Label.Length > 0)
                {
                    return Label;
                }
                PropertyInfo property = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName);
                DisplayAttribute display = property?.GetCustomAttribute<DisplayAttribute>(true);
                if (display == null)
                {
                    return "";
                }
                return display.Name ?? "";
            }
        }

        /// <summary>
        /// Example: a value with text on a field with errors gives "form-control hastext
        /// is-invalid". An empty, valid text box leaves both slots blank.
        /// </summary>
        private string cssClass => "form-control " + HasTextCssClass + " " + ValidationCssClass;

        /// <summary>
        /// InputBase's CssClass carries the field-state class from the edit context. Splitting on
        /// spaces and matching whole words keeps "valid" from counting as "invalid".
        /// </summary>
        private string ValidationCssClass => CssClass.Split(' ').Contains("invalid") ? "is-invalid" : "";

        private string HasTextCssClass
        {
            get
            {
                // Date inputs always get hastext, even when empty, because "date" and
                // "datetime-local" contain "date". "month" does not contain it, so it is treated
                // like text.
                if ((CurrentValueAsString ?? "").Length <= 0 && Type.IndexOf("date") < 0)
                {
                    return "";
                }
                return "hastext";
            }
        }

        /// <summary>
        /// Sequence numbers are fixed per source position, and the two input branches use separate
        /// ranges. A change of branch is therefore diffed as a different element rather than
        /// patched attribute by attribute.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-control-wrapper");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "pos-rel");
            // Number inputs commit only on change, with step any so the browser accepts decimals.
            // Other types write the value on every keystroke through oninput and use onchange only
            // to raise OnValueChange.
            if (Type == "number")
            {
                builder.OpenElement(6, "input");
                builder.AddAttribute(7, "id", Id);
                builder.AddAttribute(8, "type", Type);
                builder.AddMultipleAttributes(9, AdditionalAttributes);
                builder.AddAttribute(10, "class", cssClass);
                // A false value leaves the disabled attribute out entirely.
                builder.AddAttribute(11, "disabled", IsDisabled);
                builder.AddAttribute(12, "step", "any");
                builder.AddAttribute(13, "value", BindConverter.FormatValue(CurrentValueAsString));
                builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, value => { CurrentValueAsString = value; }, CurrentValueAsString));
                // Names value as the attribute the binder updates, so the renderer keeps the DOM
                // value in step with what the user typed.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(16, "input");
                builder.AddAttribute(17, "id", Id);
                builder.AddAttribute(18, "type", Type);
                builder.AddMultipleAttributes(19, AdditionalAttributes);
                builder.AddAttribute(20, "class", cssClass);
                builder.AddAttribute(21, "disabled", IsDisabled);
                builder.AddAttribute(22, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangeAsync));
                builder.AddAttribute(23, "value", BindConverter.FormatValue(CurrentValueAsString));
                builder.AddAttribute(24, "oninput", EventCallback.Factory.CreateBinder(this, value => { CurrentValueAsString = value; }, CurrentValueAsString));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            // The label follows the input inside the pos-rel div and points at Id, which
            // OnInitializedAsync always fills.
            if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
            {
                builder.OpenElement(26, "label");
                builder.AddAttribute(27, "class", "form-control-label");
                builder.AddAttribute(28, "for", Id);
                builder.AddContent(30, LabelCaption);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "pos-rel");
            builder.OpenElement(35, "div");
            // HideErrorSpace drops the pos-abs class from the message box. It also shrinks the
            // spacer below from py-3 to py-1.
            builder.AddAttribute(36, "class", "invalid-feedback  " + (!HideErrorSpace ? "pos-abs" : ""));
            builder.OpenComponent<ValidationMessage<TItem>>(38);
            builder.AddComponentParameter(39, "For", ValidationFor);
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
            // A generated Id keeps the label's for attribute linked to the input when the caller
            // gives none.
            if (string.IsNullOrEmpty(Id))
            {
                Id = GuidHelper.RandomNoHexString();
            }
            Type itemType = typeof(TItem);
            if (itemType != null)
            {
                // Only exact int and decimal become number. int?, long and double keep whatever
                // Type was given.
                if (itemType == typeof(int) || itemType == typeof(decimal))
                {
                    Type = "number";
                }
                else if ((Nullable.GetUnderlyingType(itemType) ?? itemType) == typeof(DateTime) && Type != "date" && Type != "datetime-local" && Type != "month")
                {
                    // A caller's "datetime" is replaced by "date" here, but datetime-local and
                    // month are kept.
                    Type = "date";
                }
            }
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// InputBase calls this to fill the box. Null shows as empty. DateTime fields follow Type:
        /// yyyy-MM-dd for date, yyyy-MM-dd HH:mm for datetime or datetime-local, yyyy-MM for month,
        /// and an empty string for any other Type. These branches format CurrentValue rather than
        /// the value argument.
        /// </summary>
        protected override string FormatValueAsString(TItem value)
        {
            if (value == null)
            {
                return "";
            }
            if (typeof(TItem) == typeof(DateTime) || typeof(TItem) == typeof(DateTime?))
            {
                string result = "";
                switch (Type)
                {
                    case "date":
                        result = (((object)CurrentValue as DateTime?) ?? DateTime.MinValue).ToString("yyyy-MM-dd");
                        break;
                    case "datetime":
                    case "datetime-local":
                        result = (((object)CurrentValue as DateTime?) ?? DateTime.MinValue).ToString("yyyy-MM-dd HH:mm");
                        break;
                    case "month":
                        result = (((object)CurrentValue as DateTime?) ?? DateTime.MinValue).ToString("yyyy-MM");
                        break;
                }
                return result;
            }
            // Other types use their own ToString, so decimals follow the current culture.
            return value.ToString();
        }

        /// <summary>
        /// A false return makes InputBase keep the typed text and record validationErrorMessage for
        /// the field instead of changing the value.
        /// </summary>
        protected override bool TryParseValueFromString(string value, [MaybeNullWhen(false)] out TItem result, [NotNullWhen(false)] out string validationErrorMessage)
        {
            try
            {
                if (value == null)
                {
                    result = default;
                }
                else
                {
                    // Nullable types convert to their underlying type, and the boxed result casts
                    // back to TItem: for int?, "42" becomes a boxed 42 and then an int?. For a
                    // non-nullable int, an empty or non-numeric string throws and lands in the
                    // catch.
                    Type targetType = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
                    result = (TItem)Convert.ChangeType(value, targetType, null);
                }
            }
            catch (Exception)
            {
                result = default;
                // Example: with no DisplayName and field Age, input "abc" gives "The Age field is
                // not valid."
                validationErrorMessage = $"The {DisplayName ?? FieldIdentifier.FieldName} field is not valid.";
                return false;
            }
            validationErrorMessage = "";
            return true;
        }

        private async Task OnChangeAsync()
        {
            await OnValueChange.InvokeAsync();
        }
    }
            #endregion code Blazor TextBox 2024-11-05
        #endregion code Blazor TextBox
    #endregion code Blazor
    #endregion code
}
