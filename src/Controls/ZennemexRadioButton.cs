/*
 * A Blazor form input bound to a bool that renders as a pair of radio buttons, the true option
 * first and the false option second, beside a caption and above a validation message. The caption
 * is Label or, when that is empty, the Display name on the bound model property. Choosing an
 * option converts the input's "true" or "false" value and writes it to CurrentValue, which
 * notifies the bound value and edit context. An Id is generated at initialization when none is
 * given; it names the radio group and prefixes both input ids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using ZennemexNetShared.Services;

namespace CalbeNex.Controls
{

    public class ZennemexRadioButton :
       InputBase<bool>
    {
        [Parameter]
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Left null by default and replaced in OnInitializedAsync when null or empty.
        /// </summary>
        [Parameter]
        public string Id { get; set; } = null!;

        [Parameter]
        public bool HideErrorSpace { get; set; } = false;

        [Parameter]
        public bool HidePreSpace { get; set; } = false;

        [Parameter]
        public bool HideLabel { get; set; } = false;

        /// <summary>
        /// Handed to the ValidationMessage below the options, so it should point at the same field
        /// as the bound value for its messages to appear.
        /// </summary>
        [Parameter, EditorRequired]
        public Expression<Func<bool>> ValidationFor { get; set; } = null!;

        /// <summary>
        /// Index 0 labels the true option and index 1 the false option; fewer than two entries
        /// makes rendering throw.
        /// </summary>
        [Parameter]
        public List<string> OptionLabels { get; set; } = new List<string>() { "Yes", "No" };

        /// <summary>
        /// Index 0 is the column class for the caption and index 1 for the option pair; fewer than
        /// two entries makes rendering throw.
        /// </summary>
        [Parameter]
        public List<string> OptionLabelCss { get; set; } = new List<string>() { "col-7 col-md-8", "col-5 col-md-4" };

        [Parameter]
        public bool IsDisabled { get; set; } = false;

        private string LabelCaption
        {
            get
            {
                if(this.Label != null && this.Label.Length > 0)
                    return this.Label;
                // Falls back to the Display attribute's Name on the model property named by
                // FieldIdentifier; a missing property or attribute yields an empty caption.
                return 
                  (this.FieldIdentifier.Model
                        .GetType()
                        .GetProperty(this.FieldIdentifier.FieldName)
                        ?.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>(true))
                    ?.Name
                 ?? "";
            }
        }

        /// <summary>
        /// Adds "is-invalid" when CssClass holds "invalid", e.g. "modified invalid" after an edit
        /// that fails validation.
        /// </summary>
        private string ValidationCssClass
          => this.CssClass.Split(' ').Contains("invalid") ? "is-invalid" : "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", !this.HidePreSpace ? "py-2" : "");
            builder.CloseElement();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "form-check ps-0");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", this.OptionLabelCss[0]);
            builder.OpenElement(9, "label");
            builder.AddAttribute(10, "class", "form-check-label form-radio-label");
            builder.AddAttribute(11, "for", this.Id);
            // The label element is still emitted when the caption is blank or hidden; only its
            // text is left out.
            if (!string.IsNullOrWhiteSpace(this.LabelCaption) && !this.HideLabel)
            {
                builder.AddContent(12, this.LabelCaption);
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", this.OptionLabelCss[1]);
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "d-flex px-2");
            // Each region gives BuildOption its own sequence-number space, so both calls can reuse
            // numbers 0 to 15 without clashing with each other or the outer tree.
            builder.OpenRegion(17);
            this.BuildOption(builder, true, this.OptionLabels[0]);
            builder.CloseRegion();
            builder.AddMarkupContent(18, "<div class=\"px-3\"></div>");
            builder.OpenRegion(19);
            this.BuildOption(builder, false, this.OptionLabels[1]);
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "pos-rel");
            builder.OpenElement(22, "div");
            // When the error space is kept, pos-abs places the message inside the relative
            // wrapper, and the py-3 spacer below reserves room for it.
            builder.AddAttribute(23, "class", "invalid-feedback text-end  " + (!this.HideErrorSpace ? "pos-abs" : ""));
            builder.OpenComponent<ValidationMessage<bool>>(24);
            builder.AddAttribute(25, "For", this.ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", !this.HideErrorSpace ? "py-3" : "py-1");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildOption(RenderTreeBuilder builder, bool optionValue, string optionLabel)
        {
            string value = optionValue ? "true" : "false";
            // For Id "abc" the inputs get "abc_true" and "abc_false", while both share name "abc"
            // and so form one radio group.
            string inputId = this.Id + "_" + value;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-check " + this.ValidationCssClass);

            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "form-check-input cursor-pointer");
            builder.AddAttribute(4, "type", "radio");
            builder.AddAttribute(5, "name", this.Id);
            builder.AddAttribute(6, "id", inputId);
            builder.AddAttribute(7, "value", value);
            // Only the option equal to CurrentValue is checked, so the default false value selects
            // the second option.
            builder.AddAttribute(8, "checked", this.CurrentValue == optionValue);
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, this.OnValueChanged));
            // Splatted attributes go on both inputs after the component's own, so a same-named one
            // replaces the value set above.
            builder.AddMultipleAttributes(10, this.AdditionalAttributes);
            if (this.IsDisabled)
            {
                // Added after the splatted attributes, so IsDisabled disables both options
                // whatever AdditionalAttributes holds.
                builder.AddAttribute(11, "disabled", true);
            }
            builder.CloseElement();

            builder.OpenElement(12, "label");
            builder.AddAttribute(13, "class", "form-check-label cursor-pointer");
            builder.AddAttribute(14, "for", inputId);
            builder.AddContent(15, optionLabel);
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override Task OnInitializedAsync()
        {
            // A generated Id keeps the group name and input ids from being empty.
            if(string.IsNullOrEmpty(this.Id))
            {
                this.Id = GuidHelper.RandomNoHexString();
            }

            return base.OnInitializedAsync();
        }

        protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out bool result,
            [NotNullWhen(false)] out string? validationErrorMessage)
        {
            // Reports success for every input: an unparseable string leaves result false and no
            // parse error is ever recorded.
            Boolean.TryParse(value, out result);
            validationErrorMessage = "";
            return true;
        }

        private void OnValueChanged(ChangeEventArgs e)
        {
            // The value is the input's "true" or "false" attribute, and only a real change is
            // written back.
            bool newValue = Convert.ToBoolean(e.Value);
            if (newValue != this.CurrentValue)
            {
                // Setting CurrentValue raises ValueChanged.
                this.CurrentValue = newValue;
            }
        }
    }
}
