/*
 * A Blazor checkbox bound to a bool that can also re-run its own DataAnnotations check whenever an
 * injected trigger service asks it to. On initialization it ensures an Id, reads the bound value
 * through ValueExpression and registers ValidateInput with the service. Dispose deregisters that
 * same method. When the service passes in a model, only checkboxes bound to that model validate
 * and keep one message for display. The caption comes from Label, or else from the bound
 * property's Display name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using ZennemexNetShared.Services;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace CalbeNex.ControlsLite;

public partial class ZennemexCheckBoxLite : InputBase<bool>, IDisposable
{
    [Inject]
    private ZennemexValidationTriggerService? zennemexValidationTriggerService { get; set; }

    [Parameter]
    public string? Id { get; set; }

    [Parameter]
    public bool HidePreSpace { get; set; }

   
    [Parameter]
    public string Label { get; set; } = string.Empty;

    [Parameter]
    public bool HideErrorSpace { get; set; } = true;

    [Parameter]
    public bool HideLabel { get; set; } = true;

    /// <summary>
    /// An explicit Label wins; otherwise reflection reads the bound property's DisplayAttribute, so
    /// [Display(Name = "Active")] yields "Active", and a missing property or attribute yields "".
    /// </summary>
    private string? LabelCaption
    {
        get
        {

            if (Label is not null && Label.Length > 0)
            {
                return Label;
            }
            
            var member = FieldIdentifier.Model.GetType().
                                GetProperty(FieldIdentifier.FieldName);
            DisplayAttribute? attr = member?.GetCustomAttribute<DisplayAttribute>();
            return attr?.Name ?? "";
        }
    }

    private string ValidationCssClass
    {
        get
        {
            // Splitting on spaces matches the whole "invalid" token from InputBase's CssClass,
            // which is then mapped to "is-invalid".
            if (CssClass.Split(' ').Contains("invalid")) return "is-invalid";
            return "";
        }
    }

    /// <summary>
    /// Set by validateInput; null means the last check passed.
    /// </summary>
    private string? validationMessage;

    protected override Task OnInitializedAsync()
    {
        // An Id is generated only when the caller supplied none.
        if (String.IsNullOrEmpty(Id)) Id = GuidHelper.RandomNoHexString();


        if (ValueExpression != null)
        {
            CurrentValue = ValueExpression.Compile().Invoke();
        }

        // The service may be absent, so registration is skipped rather than failing.
        zennemexValidationTriggerService?.RegisterChildFunction(ValidateInput);

        return base.OnInitializedAsync();
    }

    void ValidateInput(object item)
    {
        // Only the controls bound to the given model re-validate.
        if (item == FieldIdentifier.Model)
        {
            validateInput();
        }
    }

    private void validateInput()
    {
        // Checks this property's attributes against the current value; only the first message is kept.
        var context = new ValidationContext(FieldIdentifier.Model) { MemberName = FieldIdentifier.FieldName };
        var results = new List<ValidationResult>();
        validationMessage = Validator.TryValidateProperty(CurrentValue, context, results) ? null : results.FirstOrDefault()?.ErrorMessage;
        // Needed because this can run from the service's callback rather than from the component's
        // own events.
        StateHasChanged();
    }

    public void Dispose()
    {
        zennemexValidationTriggerService?.DeRegisterChildFunction(ValidateInput);
    }

    protected override bool TryParseValueFromString(string? value, out bool result, out string validationErrorMessage)
    {
        // Unparseable text leaves result false and still reports success, so parsing never adds an
        // error.
        bool.TryParse(value, out result);
        validationErrorMessage = "";
        return true;
    }
}
