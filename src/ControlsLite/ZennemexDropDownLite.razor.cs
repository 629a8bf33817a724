/*
 * A searchable drop-down input bound to TItem whose options are ValueText value/text pairs.
 * Picking an option through ClickItem or HandleInput converts the option's value to TItem, writes
 * CurrentValue and validates. FormatValueAsString maps the current value back to its option text.
 * FilteredDataSource narrows the options by SearchText. As with the checkbox, ValidateInput is
 * registered with the trigger service at startup and deregistered in Dispose, so a model-wide
 * request re-validates every drop-down bound to that model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using CalbeNex.Models;
using ZennemexNetShared.Services;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace CalbeNex.ControlsLite;
public partial class ZennemexDropDownLite<TItem> : InputBase<TItem>, IDisposable
{

    [Inject] private ZennemexValidationTriggerService zennemexValidationTriggerService { get; set; }


    [Parameter]
    public string Label { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public List<ValueText> DataSource { get; set; } = new List<ValueText>();

    [Parameter]
    public bool HideErrorSpace { get; set; } = true;

    [Parameter]
    public bool HideLabel { get; set; } = true;

    [Parameter]
    public string? Id { get; set; }

    [Parameter]
    public ValueText? SelectedItem { get; set; }

    [Parameter]
    public bool IsDisabled { get; set; }

    [Parameter]
    public bool IsDropUp { get; set; }

    private string? validationMessage;

    /// <summary>
    /// Explicit Label first; otherwise the bound property's Display name, or "" when none exists.
    /// </summary>
    private string LabelCaption
    {
        get
        {

            if (Label is not null && Label.Length > 0)
            {
                return Label;
            }


            var member = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName);
            DisplayAttribute? attr = member?.GetCustomAttribute<DisplayAttribute>();

            return attr?.Name ?? "";
        }
    }

    private string SearchText = "";

    private IEnumerable<ValueText> FilteredDataSource
    {
        get
        {
            // Whitespace-only search text counts as empty and shows every option.
            if (SearchText.Trim().Length > 0)
            {
                // Case-insensitive substring match after upper-casing both sides, with a null Text
                // treated as "". For example, "ab" matches "Cab". The untrimmed SearchText is used
                // here, so " ab" only matches text containing " AB".
                return DataSource.Where(x => (x.Text ?? "").ToUpper().IndexOf(SearchText.ToUpper()) >= 0);
            }
            else
            {
                return DataSource;
            }
        }
    }

    private string ValidationCssClass
    {
        get
        {
            if (CssClass.Split(' ').Contains("invalid")) return "is-invalid";
            return "";
        }
    }

    private string HasTextCssClass
    {
        get
        {
            // CurrentValueAsString goes through FormatValueAsString, so "hastext" appears only
            // when the value maps to an option with non-empty text.
            if ((CurrentValueAsString ?? "").Length > 0) return "hastext";
            return "";
        }
    }


    protected override Task OnInitializedAsync()
    {

        if (String.IsNullOrEmpty(Id)) Id = GuidHelper.RandomNoHexString();


        if (ValueExpression != null)
        {
            CurrentValue = ValueExpression.Compile().Invoke();
        }




        zennemexValidationTriggerService?.RegisterChildFunction(ValidateInput);

        return base.OnInitializedAsync();
    }


    /// <summary>
    /// A null input or a failed conversion yields default(TItem) yet still reports success, so bad
    /// text never produces a parse error. For example, "5" with TItem int? is converted as int to
    /// 5.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out TItem result, [NotNullWhen(false)] out string? validationErrorMessage)
    {
        try
        {
            if (value == null)
            {
                result = default(TItem);
            }
            else
            {
                var type = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
                result = (TItem)Convert.ChangeType(value, type);

            }

        }
        catch (Exception ex)
        {
            result = default(TItem);
        }



        validationErrorMessage = "";
        return true;

    }

    protected void ClickItem(ValueText item)
    {

        // Convert.ChangeType cannot target Nullable<T>, so int? is unwrapped to int first.
        Type? targetType = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);

        if (item.Value == null)
        {
            // A null option value clears the selection without conversion.
            CurrentValue = item.Value;
        }
        else
        {
            // Unlike TryParseValueFromString, a conversion failure here is not caught and
            // propagates to the caller.
            CurrentValue = (TItem)Convert.ChangeType(item.Value, targetType);
        }
        validateInput();
    }

    protected override string FormatValueAsString(TItem? value)
    {
        // This does a reverse lookup that returns the first matching option's Text rather than the
        // raw value. A value with no matching option shows as "".
        return DataSource.Find(x => x.Value == value)?.Text ?? "";
    }

    void HandleInput(ChangeEventArgs e)
    {
        ClickItem((ValueText)e.Value);
        validateInput();
    }

    void ValidateInput(object item)
    {

        // Requests for other models are ignored.
        if (item != FieldIdentifier.Model) return;
        validateInput();
    }

    void validateInput()
    {

        List<ValidationResult> results = new();
        var fieldName = FieldIdentifier.FieldName;
        // Without a field name, validation is skipped, but the component still re-renders and
        // keeps the previous message.
        if (!string.IsNullOrEmpty(fieldName))
        {
            var validationContext = new ValidationContext(FieldIdentifier.Model) { MemberName = fieldName };
            if (Validator.TryValidateProperty(CurrentValue, validationContext, results))
            {
                validationMessage = null;
            }
            else
            {
                validationMessage = results.FirstOrDefault()?.ErrorMessage;
            }
        }
        StateHasChanged();
    }




    public void Dispose()
    {
        // This stops the service from calling back into a disposed component.
        zennemexValidationTriggerService?.DeRegisterChildFunction(ValidateInput);
    }
}
