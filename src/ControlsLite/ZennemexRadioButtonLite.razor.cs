/*
 * Binds a bool form field to a Blazor input. The label text comes from the Label parameter or from
 * the bound property's [Display] name, and the Bootstrap error class follows InputBase's field
 * state. A change event from the element is turned into a bool and written through CurrentValue so
 * the EditContext sees it. An Id is filled in at initialization when none is given.
 */
using ZennemexNetShared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace CalbeNex.ControlsLite;

public partial class ZennemexRadioButtonLite : InputBase<bool>
{

    [Parameter, EditorRequired]
    public Expression<Func<bool>>? ValidationFor { get; set; }

    [Parameter]
    public string Label { get; set; } = string.Empty;

    [Parameter]
    public string? Id { get; set; }

    [Parameter]
    public bool HideErrorSpace { get; set; }

    [Parameter]
    public bool HidePreSpace { get; set; }

    [Parameter]
    public bool HideLabel { get; set; }

    /// <summary>
    /// Label wins when it is non-empty. Otherwise the property named by FieldIdentifier is looked
    /// up by reflection on the model's runtime type, so a property marked [Display(Name = "Agree")]
    /// with no Label yields "Agree"; a missing property or attribute yields "".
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
                DisplayAttribute? displayAttribute = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName)?.GetCustomAttribute<DisplayAttribute>(true);

                if (displayAttribute != null)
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

    private string ValidationCssClass
    {
        get
        {
            // InputBase's classes include "invalid" (e.g. "modified invalid") for a field with errors;
            // it is mapped to the Bootstrap "is-invalid" class so the feedback block shows.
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

    protected override Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(Id))
        {
            Id = GuidHelper.RandomNoHexString();
        }

        return base.OnInitializedAsync();
    }

    /// <summary>
    /// Always reports success; text bool.TryParse cannot read, such as "yes", leaves result false
    /// instead of raising a parse error.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out bool result, [NotNullWhen(false)] out string? validationErrorMessage)
    {
        _ = bool.TryParse(value, out result);        
        validationErrorMessage = "";
        return true;
    }

    /// <summary>
    /// Convert.ToBoolean accepts both a bool and the strings "true"/"false" from the element, and
    /// CurrentValue is assigned only when the result differs.
    /// </summary>
    private void OnValueChanged(ChangeEventArgs e)
    {
        bool inputBool = Convert.ToBoolean(e.Value);

        if (inputBool != CurrentValue)
        {
            this.CurrentValue = inputBool;
        }
    }
}
