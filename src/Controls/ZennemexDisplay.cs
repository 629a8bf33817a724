using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using CalbeNex.Models;
using ZennemexNetShared.Services;

namespace CalbeNex.Controls;

/// <summary>
/// A read-only form field that shows either a caller-supplied raw string or the bound value turned
/// into text, with an optional label and validation message.
/// </summary>
public class ZennemexDisplay<TItem> : InputBase<TItem>
{
    /// <summary>
    /// Builds an outer wrapper with an inner positioned div holding the field and its label. The
    /// validation block follows inside the wrapper, and an optional spacer goes after it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-control-wrapper");
        builder.AddAttribute(2, "b-zrm6a0v0ct");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pos-rel");
        builder.AddAttribute(5, "b-zrm6a0v0ct");
        // A non-null RawValue is shown as given and never passes through FormatValueAsString.
        // Otherwise CurrentValueAsString shows the bound value formatted by that method.
        if (RawValue!=null)
        {
            if (ShowInMultiline)
            {
                builder.OpenElement(6, "textarea");
                builder.AddAttribute(42, "id", Id);
                builder.AddAttribute(7, "readonly");
                builder.AddAttribute(8, "class", cssClass);
                builder.AddAttribute(9, "disabled", IsDisabled);
                builder.AddAttribute(10, "value", BindConverter.FormatValue(RawValue));
                builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder<string>(this, value => RawValue = value, RawValue));
                // Tells the renderer that the onchange binder updates "value", so diffing keeps
                // the DOM value and the component value in step.
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(12, "b-zrm6a0v0ct");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(13, "input");
                builder.AddAttribute(43, "id", Id);
                builder.AddAttribute(14, "readonly");
                builder.AddAttribute(15, "class", cssClass);
                builder.AddAttribute(16, "disabled", IsDisabled);
                builder.AddAttribute(17, "value", BindConverter.FormatValue(RawValue));
                builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder<string>(this, value => RawValue = value, RawValue));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(19, "b-zrm6a0v0ct");
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(20, "input");
            builder.AddAttribute(44, "id", Id);
            builder.AddAttribute(21, "readonly");
            builder.AddAttribute(22, "class", cssClass);
            builder.AddAttribute(23, "disabled", IsDisabled);
            builder.AddAttribute(24, "step", "any");
            builder.AddAttribute(25, "value", BindConverter.FormatValue(CurrentValueAsString));
            builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder<string>(this, value => CurrentValueAsString = value, CurrentValueAsString));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(27, "b-zrm6a0v0ct");
            builder.CloseElement();
        }
        // The label appears only when a non-blank caption resolves and HideLabel is false. Its
        // "for" uses Id, which OnInitializedAsync guarantees is set.
        if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
        {
            builder.OpenElement(28, "label");
            builder.AddAttribute(29, "class", "form-control-label");
            builder.AddAttribute(30, "for", Id);
            builder.AddAttribute(31, "b-zrm6a0v0ct");
            builder.AddContent(32, LabelCaption);
            builder.CloseElement();
        }
        builder.CloseElement();
        // The validation message appears only when the caller passes an expression for the bound
        // field.
        if (ValidationFor != null)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "pos-rel");
            builder.AddAttribute(35, "b-zrm6a0v0ct");
            builder.OpenElement(36, "div");
            // Without HideErrorSpace the message is absolutely positioned, so it does not push the
            // layout down.
            builder.AddAttribute(37, "class", "invalid-feedback  " + ((!HideErrorSpace) ? "pos-abs" : ""));
            builder.AddAttribute(38, "b-zrm6a0v0ct");
            builder.OpenComponent<ValidationMessage<TItem>>(39);
            builder.AddAttribute(40, "For", ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        if (!HideBottomSpace)
        {
            builder.AddMarkupContent(41, "<div class=\"py-3\" b-zrm6a0v0ct></div>");
        }
    }
    [Parameter]
    public Expression<Func<TItem>>? ValidationFor { get; set; }

    [Parameter]
    public string Label { get; set; } = string.Empty;

    [Parameter]
    public string? Id { get; set; } = null!;

    [Parameter]
    public bool IsDisabled { get; set; } = false;
    [Parameter]
    public bool HideErrorSpace { get; set; }
    [Parameter]
    public bool HideLabel { get; set; }

    [Parameter]
    public bool HideBottomSpace { get; set; }

    [Parameter]
    public bool ShowInMultiline { get; set; }

    /// <summary>
    /// When non-null, this text replaces the formatted bound value in the field.
    /// </summary>
    [Parameter]
    public string RawValue { get; set; }

    /// <summary>
    /// Value/text pairs that take priority over Format when the bound value is turned into text.
    /// </summary>
    [Parameter]
    public List<ValueText> DataSource { get; set; } = new List<ValueText>();

    [Parameter]
    public string Format { get; set; } = "";

    /// <summary>
    /// Resolves the caption in this order: Label if non-empty, then the Name of a DisplayAttribute
    /// on the bound model property, then "". For example, an empty Label over a property marked
    /// [Display(Name = "Amount")] gives "Amount".
    /// </summary>
    private string LabelCaption => 
    (((Label!=null) && (Label.Length > 0))?( Label): (FieldIdentifier.Model.GetType()?.GetProperty(FieldIdentifier.FieldName)?.GetCustomAttribute<DisplayAttribute>(true))?.Name) ?? "";

    private string cssClass => "form-control ";
    
    private string ValidationCssClass =>  (CssClass.Split(' ').Contains("invalid")) ? "is-invalid" :  (""); 

    protected override Task OnInitializedAsync()
    {
        // Assigns a generated id when none is given, so the label's "for" still points at the
        // input.
        if (string.IsNullOrEmpty(Id))
        {
            Id = GuidHelper.RandomNoHexString();
        }
        return base.OnInitializedAsync();
    }

    /// <summary>
    /// Checks run in this order: a null value gives "", a non-empty DataSource maps the value to
    /// its Text, a non-empty Format is applied, and otherwise plain ToString is used.
    /// </summary>
    protected override string FormatValueAsString(TItem value)
    {
        if (value == null)
        {
            return "";
        }
        if (DataSource.Count > 0)
        {
            ValueText detail = DataSource.Find((ValueText x) => x.Value == value);
            
            // A value missing from a non-empty DataSource shows " - " rather than falling through
            // to Format.
            return detail?.Text ?? " - ";
        }
        if (Format.Length > 0)
        {
            // The call is bound at runtime, so TItem must have a ToString(string) overload when
            // Format is set. For example, a decimal 3.5 with "N2" gives "3.50" in many cultures.
            return (string)((dynamic)value).ToString(Format);
        }
        return value.ToString() ?? "";
        
    }
    protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(true)] out TItem result, [NotNullWhen(false)] out string? validationErrorMessage)
    {
        try
        {
            if(value == null)
            {
                result =  default(TItem);
            }
            else
            {
                // Unwraps nullable types so that, for example, "42" for an int? is converted to
                // int and then stored as int?.
                var targetType = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
                result = (TItem)Convert.ChangeType(value, targetType);
            }
        }
        catch (Exception)
        {
            // Any conversion failure leaves the default value instead of raising a parse error.
            result = default(TItem);
        }
        validationErrorMessage = "";
        // Every input is reported as parsed with an empty message, so this method never adds a
        // parse error.
        return true;
    }
}
