/*
 * Binds a form field of any type TItem to a single-line input whose HTML type is chosen from
 * TItem, and checks it with DataAnnotations apart from the EditContext. Initialization sets the Id
 * and Type, loads the bound value and subscribes ValidateInput to the
 * ZennemexValidationTriggerService, and Dispose removes it. Each input event is parsed through
 * CurrentValueAsString and TryParseValueFromString, then validateInput keeps the first error for
 * the property in validationMessage and asks for a rerender.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using CalbeNex.ControlsLite;
using ZennemexNetShared.Services;

namespace CalbeNex.ControlsLite;

public partial class ZennemexTextBoxLite<TItem> : InputBase<TItem>, IDisposable
{
    [Inject]
    private ZennemexValidationTriggerService? zennemexValidationTriggerService { get; set; }

    [Parameter]
    public string Label { get; set; } = string.Empty;
    
    [Parameter]
    public string? Id { get; set; }

    [Parameter]
    public string Type { get; set; } = "text";

    [Parameter]
    public bool HideErrorSpace { get; set; } = true;

    [Parameter]
    public bool HideLabel { get; set; } = true;

    [Parameter]
    public bool IsDisabled { get; set; }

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
                DisplayAttribute? displayAttribute = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName)?.GetCustomAttribute<DisplayAttribute>(true);

                if(displayAttribute != null)
                {
                    return displayAttribute.Name ?? "";
                }
                else
                {
                    return "";
                }
            }
        }
    }

    private string? validationMessage;

    /// <summary>
    /// Joins the base class, the text marker and the error marker with spaces, giving e.g.
    /// "form-control hastext is-invalid".
    /// </summary>
    private string cssClass { get { return "form-control " + HasTextCssClass + " " + ValidationCssClass; } }

    private string ValidationCssClass
    {
        get
        {
            if (CssClass.Split(' ').Contains("invalid"))
            {
                return "is-invalid";
            }
            else
            {
                return "";
            }
        }
    }

    /// <summary>
    /// Date-like types always carry "hastext", even when empty; other types carry it only once
    /// CurrentValueAsString is non-empty.
    /// </summary>
    private string HasTextCssClass
    {
        get
        {
            if ((CurrentValueAsString ?? "").Length > 0 || Type.IndexOf("date") > -1)
            {
                return "hastext";
            }
            else
            {
                return "";
            }
        }
    }

    protected override Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(Id))
        {
            Id = GuidHelper.RandomNoHexString();
        }

        // A Type supplied for int or decimal is always overwritten with "number". A DateTime or
        // DateTime? field keeps "date", "datetime-local" or "month" and is set to "date" from
        // anything else.
        if (typeof(TItem) is not null)
        {
            if(typeof(TItem) == typeof(int) || typeof(TItem) == typeof(decimal))
            {
                Type = "number";
            }
            else if((Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem)) == typeof(DateTime) && Type != "date" && Type != "datetime-local" && Type != "month") 
            {
                Type = "date";
            }
        }

        // Reads the model value once by compiling and invoking the bound expression.
        if (ValueExpression != null)
        {
            CurrentValue = ValueExpression.Compile()();
        }

        // Dispose passes this same method to DeRegisterChildFunction, so the handler added here is
        // the one removed.
        zennemexValidationTriggerService?.RegisterChildFunction(ValidateInput);

        return base.OnInitializedAsync();
    }

    protected override string? FormatValueAsString(TItem? value)
    {
        if (value is null)
            return "";

        // The cast through object recovers the DateTime from CurrentValue, falling back to
        // DateTime.MinValue. The pattern follows Type, e.g. yyyy-MM for "month", and a non-date
        // Type yields "".
        if (typeof(TItem) == typeof(DateTime) || typeof(TItem) == typeof(DateTime?))
        {
            string FormatString = "";
            switch (Type)
            {
                case "date": FormatString = "yyyy-MM-dd"; break;
                case "datetime":
                case "datetime-local": FormatString = "yyyy-MM-dd HH:mm"; break;
                case "month": FormatString = "yyyy-MM"; break;
            }

            return FormatString.Length > 0 ? (((object?)CurrentValue as DateTime?) ?? DateTime.MinValue).ToString(FormatString) : "";
        }
        else
        {
            return value.ToString();
        }
    }

    /// <summary>
    /// Converts text to TItem, or to its underlying type for a Nullable, via Convert.ChangeType:
    /// "3.5" for decimal gives 3.5, null gives default, and "" for a number type throws and ends in
    /// the catch.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, out TItem? result, out string? validationErrorMessage)
    {
        try
        {
            if (value is null)
            {
                result = default;
            }
            else
            {
                var targetType = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
                result = (TItem?)Convert.ChangeType(value, targetType);
            }
        }
        catch (Exception)
        {
            // Text that does not convert is reported as a parse error and leaves the value as it was.
            result = default;
            // The field name stands in when DisplayName is null, e.g. "The Price field is not
            // valid."
            validationErrorMessage = $"The {DisplayName ?? FieldIdentifier.FieldName} field is not valid.";
            return false;
        }
        validationErrorMessage = "";
        
        return true;
    }

    /// <summary>
    /// Parsing and EditContext parse errors are handled by InputBase's CurrentValueAsString setter,
    /// and a null value clears to default. The property's own DataAnnotations check then runs in
    /// both cases.
    /// </summary>
    private void HandleInput(ChangeEventArgs e)
    {
        if (e.Value != null)
        {
            CurrentValueAsString = e.Value.ToString();
        }
        else
        {
            CurrentValue = default;
        }
        validateInput();        
    }

    /// <summary>
    /// Reacts only when the trigger passes the exact model instance this input is bound to, so
    /// other models' triggers are ignored.
    /// </summary>
    void ValidateInput(object item)
    {
        if (item == FieldIdentifier.Model)
        {
            validateInput();
        }
    }

    /// <summary>
    /// Validator.TryValidateProperty checks CurrentValue against the member's attributes, and only
    /// the first error message is kept. The rerender is requested explicitly because calls from the
    /// trigger service arrive outside Blazor's event handling.
    /// </summary>
    private void validateInput()
    {
        var context = new ValidationContext(FieldIdentifier.Model);
        List<System.ComponentModel.DataAnnotations.ValidationResult> validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
        var propName = FieldIdentifier.FieldName;

        if (!string.IsNullOrEmpty(propName))
        {
            context.MemberName = propName;

            if(Validator.TryValidateProperty(CurrentValue, context, validationResults))
            {
                validationMessage = null;
            }
            else
            {
                validationMessage = validationResults.FirstOrDefault()?.ErrorMessage;
            }
        }

        StateHasChanged();
    }

    public void Dispose()
    {
        zennemexValidationTriggerService?.DeRegisterChildFunction(ValidateInput);
    }
}
