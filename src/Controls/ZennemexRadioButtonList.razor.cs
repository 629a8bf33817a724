/*
 * Logic for a generic radio-button list bound to a form field of type TItem, with its options
 * taken from DataSource. The caption falls back to the bound property's Display name, and an Id is
 * generated when none is supplied. A selected radio's value passes through OnValueChanged, which
 * converts it back to TItem and stores it in CurrentValue. Values that fail to convert become
 * default(TItem) rather than producing a validation error.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using CalbeNex.Models;
using ZennemexNetShared.Services;


namespace CalbeNex.Controls
{
 
    public partial class ZennemexRadioButtonList<TItem>
    {
        [Parameter][EditorRequired] public Expression<Func<TItem>> ValidationFor { get; set; }

        [Parameter][EditorRequired] public List<ValueText> DataSource { get; set; } = [];

        [Parameter] public string Id { get; set; } = null!;

        [Parameter] public string Label { get; set; } = string.Empty;

        [Parameter] public List<string> OptionLabelCss { get; set; } = ["col-7 col-md-8", "col-5 col-md-4"];

        [Parameter] public bool HideErrorSpace { get; set; } = false;
        [Parameter] public bool HidePreSpace { get; set; } = false;
        [Parameter] public bool HideLabel { get; set; } = false;

        [Parameter] public bool IsDisabled { get; set; } = false;

        private string LabelCaption
        {
            get
            {
                // A non-empty Label wins; otherwise reflection reads the Name of the
                // DisplayAttribute on the bound model property, giving an empty caption if either
                // is absent.
                if (Label != null && Label.Length > 0)
                    return Label;
                return FieldIdentifier.Model
                    .GetType()
                    .GetProperty(FieldIdentifier.FieldName)?
                    .GetCustomAttribute<DisplayAttribute>(true)
                    ?.Name ?? "";
            }
        }

        /// <summary>
        /// Splitting into whole class tokens means "modified invalid" yields "is-invalid", while a
        /// token that merely contains "invalid" does not.
        /// </summary>
        private string ValidationCssClass => CssClass.Split(' ').Contains("invalid") ? "is-invalid" : "";


        protected override Task OnInitializedAsync()
        {
            // Assigned once at initialization, so the generated Id stays the same across
            // re-renders of this instance.
            if (string.IsNullOrEmpty(Id))
                Id = GuidHelper.RandomNoHexString();
            return base.OnInitializedAsync();
        }

        protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out TItem result,
            [NotNullWhen(false)] out string? validationErrorMessage)
        {
            try
            {
                if (value == null)
                    result = default;
                else
                {
                    // A nullable TItem such as int? is converted to its underlying type, because
                    // Convert.ChangeType cannot target Nullable<T> directly.
                    var type = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
                    result = (TItem)Convert.ChangeType(value, type);
                }
            }
            catch (Exception)
            {
                result = default;
            }

            // Parsing always reports success with an empty message, so unconvertible text never
            // adds a validation message.
            validationErrorMessage = "";
            return true;
        }

        private void OnValueChanged(ChangeEventArgs e)
        {
            var type = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
            if( e.Value != null )
            { 
                // The radio's string value is converted back to TItem (an enum by name) before it
                // is stored in CurrentValue, which raises ValueChanged. A value that does not
                // convert becomes default(TItem), as in TryParseValueFromString.
                try
                {
                    CurrentValue = (TItem)(type.IsEnum ? Enum.Parse(type, e.Value.ToString()!) : Convert.ChangeType(e.Value, type));
                }
                catch (Exception)
                {
                    CurrentValue = default;
                }
                // Requests a re-render so the checked radio matches the converted value.
                StateHasChanged();
            }
        }
    }
}
