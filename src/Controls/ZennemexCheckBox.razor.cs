/*
 * Renders a Blazor checkbox bound to a bool form field, with a caption, optional HTML notes and a
 * validation message below it. It derives from InputBase<bool>, so CurrentValue, CssClass,
 * FieldIdentifier and the edit context come from the base class, while BuildRenderTree writes the
 * markup by hand. Every element carries the ScopeId attribute so the component's scoped CSS
 * matches it. OnInitializedAsync supplies an Id when none is given, so the label's "for" points at
 * the input.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using ZennemexNetShared.Services;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace CalbeNex.Controls
{
    public class ZennemexCheckBox : InputBase<bool>
    {
        /// <summary>
        /// Added as a valueless attribute to each rendered element so isolated CSS selectors keyed
        /// on it apply.
        /// </summary>
        private const string ScopeId = "b-430g97th6m";

        [Parameter] public string Label { get; set; } = string.Empty;
        /// <summary>indica expression field</summary>
        [Parameter, EditorRequired] public Expression<Func<bool>> ValidationFor { get; set; } = null!;

        /// <summary>A String identifying the items in a form 
        /// (unique), if exists not duplicate</summary>
        [Parameter] public string Id { get; set; } = null!;

        [Parameter] public bool HideErrorSpace { get; set; } = false;
        [Parameter] public bool HidePreSpace { get; set; } = false;

        [Parameter] public bool HideLabel { get; set; } = false;

        [Parameter] public bool IsDisabled { get; set; } = false;

        /// <summary>Extra notes in a label form
        /// </summary>
        [Parameter] public string Notes { get; set; } = string.Empty;

        private string LabelCaption
        {
            get
            {
                // A non-empty Label wins; otherwise reflection finds the bound property by name,
                // e.g. [Display(Name = "Accept")] yields "Accept", and a missing property,
                // attribute or Name gives "".
                if (Label != null && Label.Length > 0)
                    return Label;

                var property = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName);
                var display = property?.GetCustomAttribute<DisplayAttribute>(true);
                return display ==null ?"":  display.Name==null ?"":  display.Name;
            }
        }

        private string ValidationCssClass
        {
            get
            {
                // InputBase puts "invalid" in CssClass when the field has validation messages;
                // splitting on spaces matches only the whole class token, which is mapped to the
                // Bootstrap "is-invalid" class.
                if (CssClass.Split(' ').Contains("invalid"))
                    return "is-invalid";
                return "";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, ScopeId);

            builder.OpenElement(2, "div");
            // Spacer above the checkbox, padded unless HidePreSpace is set.
            builder.AddAttribute(3, "class", HidePreSpace ? "" : "py-2");
            builder.AddAttribute(4, ScopeId);
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "form-check ps-0");
            builder.AddAttribute(8, ScopeId);

            builder.OpenElement(9, "input");
            // Caller attributes are added first, so the class, type, id, disabled and checked
            // attributes set after them take precedence for the same names.
            builder.AddMultipleAttributes(10, AdditionalAttributes!);
            builder.AddAttribute(11, "class", "form-check-input ms-0 " + ValidationCssClass);
            builder.AddAttribute(12, "type", "checkbox");
            builder.AddAttribute(13, "id", Id);
            builder.AddAttribute(14, "disabled", IsDisabled);
            builder.AddAttribute(15, "checked", BindConverter.FormatValue(CurrentValue));
            // The binder converts the change event value to bool and assigns CurrentValue, which
            // lets InputBase update the edit context; SetUpdatesAttributeName marks "checked" as
            // changed by the browser so the renderer keeps it in sync.
            builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, value => CurrentValue = value, CurrentValue));
            builder.SetUpdatesAttributeName("checked");
            builder.AddAttribute(17, ScopeId);
            builder.CloseElement();

            builder.OpenElement(26, "label");
            builder.AddAttribute(27, "class", "form-check-label");
            builder.AddAttribute(28, "for", Id);
            builder.AddAttribute(29, ScopeId);
            // No caption text is written when it is blank or HideLabel is set, but the label
            // element still renders.
            if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
                builder.AddContent(30, LabelCaption);
            builder.CloseElement();

            builder.CloseElement();

            if (!string.IsNullOrEmpty(Notes))
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, ScopeId);
                // Cast to MarkupString, so Notes is inserted as raw HTML rather than encoded text.
                builder.AddContent(33, (MarkupString)Notes);
                builder.CloseElement();
            }

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "pos-rel");
            builder.AddAttribute(36, ScopeId);
            builder.OpenElement(37, "div");
            // With HideErrorSpace false the message is absolutely positioned inside the pos-rel
            // wrapper and the py-3 spacer below reserves room; when true it stays in normal flow
            // and the spacer shrinks to py-1.
            builder.AddAttribute(38, "class", "invalid-feedback  " + (HideErrorSpace ? "" : "pos-abs"));
            builder.AddAttribute(39, ScopeId);
            builder.OpenComponent<ValidationMessage<bool>>(40);
            // Messages are looked up through ValidationFor, not through the base ValueExpression.
            builder.AddAttribute(41, "For", ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", HideErrorSpace ? "py-1" : "py-3");
            builder.AddAttribute(45, ScopeId);
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Runs once per instance, before the first render, so the generated Id stays stable
            // across re-renders.
            if (string.IsNullOrEmpty(Id)) Id = GuidHelper.RandomNoHexString();
            await base.OnInitializedAsync();

        }

        protected override bool TryParseValueFromString(
       string? value, [MaybeNullWhen(false)] out bool result,
       [NotNullWhen(false)] out string? validationErrorMessage)
        {
            // An unparseable string leaves result false, and returning true with an empty message
            // means no parse error is ever reported.
            bool.TryParse(value, out result);
            validationErrorMessage = "";
            return true;
        }
    }
}
