/*
 * A generic Blazor form input rendered as a textarea with a label, a notes line and a validation
 * message, for any value type that Convert.ChangeType can produce from a string. Initialization
 * fills in Id and settles Type. Type then steers how dates are formatted and whether the "hastext"
 * class applies. Typed text flows through the oninput binder into TryParseValueFromString, which
 * converts it to TItem or reports an error, while FormatValueAsString turns the bound value back
 * into text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using ZennemexNetShared.Services;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;

namespace CalbeNex.Controls
{
    public class ZennemexTextArea<TItem> : InputBase<TItem>
    {
        [Parameter, EditorRequired]
        public Expression<Func<TItem>> ValidationFor { get; set; } = default!;
        #region Id
        [Parameter]
        public string? Id { get; set; }
        #endregion

        #region IsDisabled
        [Parameter]
        public bool IsDisabled { get; set; } = false;
        #endregion

        #region HideErrorSpace
        [Parameter]
        public bool HideErrorSpace { get; set; } = false;
        #endregion

        #region HideLabel
        [Parameter]
        public bool HideLabel { get; set; } = false;
        #endregion

        /// <summary>
        /// Same lookup order as elsewhere: an explicit Label, then the Display attribute's Name on
        /// the bound property, then an empty string that suppresses the label.
        /// </summary>
        string? LabelCaption
        {
            get
            {
                if (Label != null && Label.Length > 0) return Label;

                var propInfo = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName);

                var display = propInfo?.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>();
                if (display == null) return "";

                return display.Name ?? "";
            }
        }

        string cssClass => "form-control " + HasTextCssClass + " " + ValidationCssClass;

        /// <summary>
        /// Matches only the whole token "invalid", so "modified invalid" yields "is-invalid".
        /// </summary>
        string ValidationCssClass => CssClass.Split(' ').Contains("invalid") ? "is-invalid" : "";

        /// <summary>
        /// The label is rendered after the textarea and the notes inside the same positioned div.
        /// The notes div is emitted even when Notes is empty.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-control-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pos-rel");

            builder.OpenElement(4, "textarea");
            builder.AddAttribute(5, "id", Id);
            // Type is emitted as an attribute on the textarea. Within this class its effect is on
            // date formatting and on the hastext class.
            builder.AddAttribute(6, "type", Type);
            // Caller attributes come before class and disabled, and for duplicate names the later
            // one wins, so a caller's class is replaced but a caller's id overrides Id.
            builder.AddMultipleAttributes(7, AdditionalAttributes);
            builder.AddAttribute(8, "class", cssClass);
            builder.AddAttribute(9, "disabled", IsDisabled);
            builder.AddAttribute(10, "rows", Rows);
            builder.AddAttribute(11, "value", BindConverter.FormatValue(CurrentValueAsString));
            // Each keystroke runs TryParseValueFromString. A failed parse leaves CurrentValue
            // unchanged, and InputBase surfaces the message through the ValidationMessage below.
            builder.AddAttribute(12, "oninput", EventCallback.Factory.CreateBinder(this, value => CurrentValueAsString = value, CurrentValueAsString));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "text-secondary i");
            builder.AddContent(15, Notes);
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
            {
                builder.OpenElement(16, "label");
                builder.AddAttribute(17, "class", "form-control-label");
                builder.AddAttribute(18, "for", Id);
                builder.AddContent(19, LabelCaption);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "pos-rel");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "invalid-feedback  " + (!HideErrorSpace ? "pos-abs" : ""));
            builder.OpenComponent<ValidationMessage<TItem>>(24);
            builder.AddAttribute(25, "For", ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", !HideErrorSpace ? "py-3" : "py-1");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Type is forced to "number" for int and decimal even when the caller sets it. For
        /// DateTime and DateTime?, a caller value of date, datetime-local or month is kept and
        /// anything else becomes "date".
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            if (string.IsNullOrEmpty(Id))
            {
                Id = GuidHelper.RandomNoHexString();
            }

            // Update input type, allow type override
            if (typeof(TItem) == typeof(int) || typeof(TItem) == typeof(decimal))
            {
                // Only exact int and decimal match, so int?, long or double keep whatever Type the
                // caller supplied.
                Type = "number";
            }
            else if ((Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem)) == typeof(DateTime))
            {
                var inputSupportsNativePicker = Type == "date" || Type == "datetime-local" || Type == "month";

                if (!inputSupportsNativePicker)
                {
                    Type = "date";
                }
            }
            return base.OnInitializedAsync();
        }

        protected override string? FormatValueAsString(TItem? value)
        {
            // A null value, including a null DateTime?, shows as an empty string before any
            // Type-specific formatting.
            if (value == null) return "";

            if (typeof(TItem) == typeof(DateTime) || typeof(TItem) == typeof(DateTime?))
            {
                var formatted = "";
                // The format follows Type: "date" gives yyyy-MM-dd, "datetime" or "datetime-local"
                // adds HH:mm after a space, and "month" gives yyyy-MM. Any other Type falls
                // through and returns an empty string.
                switch (Type)
                {
                    case "date":
                        {
                            var dt = (CurrentValue as DateTime?) ?? DateTime.MinValue;
                            formatted = dt.ToString("yyyy-MM-dd");
                        }
                        break;
                    case "datetime" or "datetime-local":
                        {
                            var dt = (CurrentValue as DateTime?) ?? DateTime.MinValue;
                            formatted = dt.ToString("yyyy-MM-dd HH:mm");
                        }
                        break;
                    case "month":
                        {
                            var dt = (CurrentValue as DateTime?) ?? DateTime.MinValue;
                            formatted = dt.ToString("yyyy-MM");
                        }
                        break;
                }
                return formatted;
            }

            return value.ToString();
        }

        /// <summary>
        /// Uses Convert.ChangeType on the underlying type of a nullable. For example, "42" becomes
        /// 42 for int?. A failed conversion gives default(TItem) and reports failure with a
        /// "field is not valid" message.
        /// </summary>
        protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out TItem result, out string? validationErrorMessage)
        {
            try
            {
                // A null string gives default(TItem) and succeeds. An empty string still goes to
                // ChangeType, so for int or int? it throws and fails with the message below.
                if (value == null)
                {
                    result = default!;
                }
                else
                {
                    var targetType = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
                    // For a string TItem the text comes back unchanged. Numeric conversion uses
                    // the current culture, so whether "3.5" parses as a decimal depends on that
                    // culture's decimal separator.
                    result = (TItem)Convert.ChangeType(value, targetType)!;
                }
            }
            catch (Exception)
            {
                result = default!;
                // DisplayName, when set, replaces the field name, so a field named Amount with no
                // DisplayName gives "The Amount field is not valid."
                validationErrorMessage = $"The {DisplayName ?? FieldIdentifier.FieldName} field is not valid.";
                return false;
            }

            validationErrorMessage = "";

            return true;
        }
        string HasTextCssClass
        {
            get
            {
                var ret = "";
                // Any Type containing "date", such as "date" or "datetime-local", gets "hastext"
                // even when the value is empty, while "month" with an empty value does not.
                if ((CurrentValueAsString ?? "").Length > 0 || Type.IndexOf("date") >= 0)
                {
                    ret = "hastext";
                }

                return ret;
            }
        }
        [Parameter]
        public string Label { get; set; } = string.Empty;
        [Parameter]
        public string Type { get; set; } = "text";
        /// <summary>
        /// Passed straight to the textarea's rows attribute, so two visible lines unless the caller
        /// sets it.
        /// </summary>
        [Parameter]
        public int Rows { get; set; } = 2;
        [Parameter]
        public string Notes { get; set; } = "";
    }
}
