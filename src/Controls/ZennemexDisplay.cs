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

public class ZennemexDisplay<TItem> : InputBase<TItem>
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "form-control-wrapper");
        __builder.AddAttribute(2, "b-zrm6a0v0ct");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "pos-rel");
        __builder.AddAttribute(5, "b-zrm6a0v0ct");
        // A non-null RawValue is shown as given. It takes precedence over the bound value, so
        // DataSource and Format are not applied to it.
        if (RawValue!=null)
        {
            if (ShowInMultiline)
            {
                __builder.OpenElement(6, "textarea");
                __builder.AddAttribute(42, "id", Id);
                __builder.AddAttribute(7, "readonly");
                __builder.AddAttribute(8, "class", cssClass);
                __builder.AddAttribute(9, "disabled", IsDisabled);
                __builder.AddAttribute(10, "value", BindConverter.FormatValue(RawValue));
                __builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder<string>(this, __value => RawValue = __value, RawValue));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddAttribute(12, "b-zrm6a0v0ct");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(13, "input");
                __builder.AddAttribute(43, "id", Id);
                __builder.AddAttribute(14, "readonly");
                __builder.AddAttribute(15, "class", cssClass);
                __builder.AddAttribute(16, "disabled", IsDisabled);
                __builder.AddAttribute(17, "value", BindConverter.FormatValue(RawValue));
                __builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder<string>(this, __value => RawValue = __value, RawValue));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddAttribute(19, "b-zrm6a0v0ct");
                __builder.CloseElement();
            }
        }
        else
        {
            __builder.OpenElement(20, "input");
            __builder.AddAttribute(44, "id", Id);
            __builder.AddAttribute(21, "readonly");
            __builder.AddAttribute(22, "class", cssClass);
            __builder.AddAttribute(23, "disabled", IsDisabled);
            __builder.AddAttribute(24, "step", "any");
            __builder.AddAttribute(25, "value", BindConverter.FormatValue(CurrentValueAsString));
            __builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder<string>(this, __value => CurrentValueAsString = __value, CurrentValueAsString));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(27, "b-zrm6a0v0ct");
            __builder.CloseElement();
        }
        // The label is rendered inside the pos-rel div, after the input, and only when it has a
        // caption and is not hidden.
        if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
        {
            __builder.OpenElement(28, "label");
            __builder.AddAttribute(29, "class", "form-control-label");
            __builder.AddAttribute(30, "for", Id);
            __builder.AddAttribute(31, "b-zrm6a0v0ct");
            __builder.AddContent(32, LabelCaption);
            __builder.CloseElement();
        }
        // This closes the pos-rel div. The validation block below sits outside it but inside the
        // outer wrapper.
        __builder.CloseElement();
        if (ValidationFor != null)
        {
            __builder.OpenElement(33, "div");
            __builder.AddAttribute(34, "class", "pos-rel");
            __builder.AddAttribute(35, "b-zrm6a0v0ct");
            __builder.OpenElement(36, "div");
            // Without HideErrorSpace, the message is absolutely positioned so it does not push the
            // layout down.
            __builder.AddAttribute(37, "class", "invalid-feedback  " + ((!HideErrorSpace) ? "pos-abs" : ""));
            __builder.AddAttribute(38, "b-zrm6a0v0ct");
            __builder.OpenComponent<ValidationMessage<TItem>>(39);
            __builder.AddAttribute(40, "For", ValidationFor);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // This closes the outer form-control-wrapper div. The spacer below is a sibling of it.
        __builder.CloseElement();
        if (!HideBottomSpace)
        {
            __builder.AddMarkupContent(41, "<div class=\"py-3\" b-zrm6a0v0ct></div>");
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

    [Parameter]
    public string RawValue { get; set; }

    [Parameter]
    public List<ValueText> DataSource { get; set; } = new List<ValueText>();

    [Parameter]
    public string Format { get; set; } = "";

    /// <summary>
    /// An explicit Label wins. Otherwise the Name of the DisplayAttribute on the bound model
    /// property is used, and the result is empty when neither exists.
    /// </summary>
    private string LabelCaption => 
    (((Label!=null) && (Label.Length > 0))?( Label): (FieldIdentifier.Model.GetType()?.GetProperty(FieldIdentifier.FieldName)?.GetCustomAttribute<DisplayAttribute>(true))?.Name) ?? "";

    private string cssClass => "form-control ";
    
    private string ValidationCssClass =>  (CssClass.Split(' ').Contains("invalid")) ? "is-invalid" :  (""); 

    protected override Task OnInitializedAsync()
    {
        // An Id is generated once, before the first render, when none is supplied, so the label's
        // for attribute is never empty.
        if (string.IsNullOrEmpty(Id))
        {
            Id = GuidHelper.RandomNoHexString();
        }
        return base.OnInitializedAsync();
    }

    protected override string FormatValueAsString(TItem value)
    {
        if (value == null)
        {
            // A null value renders as an empty string before any lookup or formatting is tried.
            return "";
        }
        // A non-empty DataSource takes precedence, so Format is ignored whenever lookup entries
        // are supplied.
        if (DataSource.Count > 0)
        {
            // The first DataSource entry whose Value equals the bound value supplies the text.
            // When entries exist but none matches, " - " is shown instead of an empty box.
            ValueText detail = DataSource.Find((ValueText x) => x.Value == value);
            
            return detail?.Text ?? " - ";
        }
        if (Format.Length > 0)
        {
            // This works only if the runtime type has a ToString(string) overload, as numbers and
            // DateTime do. For example, a decimal 3.5 with Format "N2" shows as "3.50" in the
            // current culture. Any other type throws at runtime.
            return (string)((dynamic)value).ToString(Format);
        }
        return value.ToString() ?? "";
        
    }
    /// <summary>
    /// This always returns true with an empty message. Text that cannot be converted becomes
    /// default(TItem), so this field never raises a parse error.
    /// </summary>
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
                // Nullable types are unwrapped because Convert.ChangeType cannot target
                // Nullable<T>. For example, int? converts through int.
                var targetType = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
                result = (TItem)Convert.ChangeType(value, targetType);
            }
        }
        catch (Exception)
        {
            result = default(TItem);
        }
        validationErrorMessage = "";
        return true;
    }
}
