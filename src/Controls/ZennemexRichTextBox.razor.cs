/*
 * A Blazor form input that edits a string as rich text, with a toolbar, an editable visual pane
 * and an HTML textarea that share one bound value. During initialization, ids for the textarea and
 * the editor container are filled in when the caller gives none. The first render then passes the
 * editor id and the starting value to a browser script through IJSRuntime. Key releases in either
 * pane call a script function with that id. Updated values arrive as JSON through a shared event
 * that every instance subscribes to and filters by its own editor id, and Dispose removes that
 * subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using CalbeNex.StaticValueServices;
using ZennemexNetShared.Services;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalbeNex.Controls
{
    public class ZennemexRichTextBox : InputBase<string>
    {
        [Inject]
        private IJSRuntime jsRuntime { get; set; } = default!;
        [Parameter, EditorRequired]
        public Expression<Func<string?>> ValidationFor { get; set; } = default!;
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

        /// <summary>
        /// An explicit Label wins. Otherwise the caption is the Display attribute's Name on the
        /// bound model property, found by reflection through FieldIdentifier. A missing property, a
        /// missing attribute or a null Name each give an empty string, and BuildRenderTree then
        /// omits the label.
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
        /// CssClass comes from the EditContext's field CSS provider. Splitting on spaces matches
        /// whole tokens, so "modified invalid" gives "is-invalid" while "valid" alone does not
        /// match.
        /// </summary>
        string ValidationCssClass => CssClass.Split(' ').Contains("invalid") ? "is-invalid" : "";

        string HasTextCssClass
        {
            get
            {
                var ret = "";
                // A null value counts as empty, so "hastext" appears only once at least one
                // character is bound.
                if ((CurrentValueAsString ?? "").Length > 0)
                {
                    ret = "hastext";
                }

                return ret;
            }
        }

        #region HideLabel
        [Parameter]
        public bool HideLabel { get; set; } = false;
        #endregion

        #region HideTools
        [Parameter]
        public bool HideTools { get; set; } = false;
        #endregion

        #region ElemId
        [Parameter]
        public string? ElemId { get; set; }
        #endregion

        [Parameter]
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// The toolbar buttons carry only data-action attributes and no Blazor event handlers, so
        /// any behaviour for them has to come from script attached to the editor element.
        /// </summary>
        const string toolbarFormatMarkup =
            "<div class=\"line flex-wrap\">" +
                "<div class=\"box\">" +
                    "<span class=\"btn icon smaller\" data-action=\"bold\" title=\"Bold\"><i class=\"fas fa-bold\"></i></span>\n" +
                    "<span class=\"btn icon smaller\" data-action=\"italic\" title=\"Italic\"><i class=\"fas fa-italic\"></i></span>\n" +
                    "<span class=\"btn icon smaller\" data-action=\"underline\" title=\"Underline\"><i class=\"fas fa-underline\"></i></span>\n" +
                    "<span class=\"btn icon smaller\" data-action=\"strikeThrough\" title=\"Strike through\"><i class=\"fas fa-strikethrough\"></i></span>" +
                "</div>\n" +
                "<div class=\"box\">" +
                    "<span class=\"btn icon\" data-action=\"justifyLeft\" title=\"Justify left\"><i class=\"fas fa-align-left\"></i></span>\n" +
                    "<span class=\"btn icon\" data-action=\"justifyCenter\" title=\"Justify center\"><i class=\"fas fa-align-center\"></i></span>\n" +
                    "<span class=\"btn icon\" data-action=\"justifyRight\" title=\"Justify right\"><i class=\"fas fa-align-right\"></i></span>\n" +
                    "<span class=\"btn icon\" data-action=\"formatBlock\" title=\"Justify block\"><i class=\"fas fa-align-justify\"></i></span>" +
                "</div>\n" +
                "<div class=\"box\">" +
                    "<span class=\"btn icon\" data-action=\"insertOrderedList\" title=\"Insert ordered list\"><i class=\"fas fa-list-ol\"></i></span>\n" +
                    "<span class=\"btn icon\" data-action=\"insertUnorderedList\" title=\"Insert unordered list\"><i class=\"fas fa-list-ul\"></i></span>\n" +
                    "<span class=\"btn icon\" data-action=\"outdent\" title=\"Outdent\"><i class=\"fas fa-outdent\"></i></span>\n" +
                    "<span class=\"btn icon\" data-action=\"indent\" title=\"Indent\"><i class=\"fas fa-indent\"></i></span>" +
                "</div>\n" +
                "<div class=\"box\">" +
                    "<span class=\"btn icon\" data-action=\"insertHorizontalRule\" title=\"Insert horizontal rule\"><i class=\"fas fa-window-minimize\"></i></span>" +
                "</div>" +
            "</div>\n";

        const string toolbarEditMarkup =
            "<div class=\"line flex-wrap\">" +
                "<div class=\"box\">" +
                    "<span class=\"btn icon smaller\" data-action=\"undo\" title=\"Undo\"><i class=\"fas fa-undo-alt\"></i></span>\n" +
                    "<span class=\"btn icon\" data-action=\"removeFormat\" title=\"Remove format\"><i class=\"fas fa-eraser\"></i></span>" +
                "</div>\n" +
                "<div class=\"box\">" +
                    "<span class=\"btn icon smaller\" data-action=\"createLink\" title=\"Insert Link\"><i class=\"fas fa-link\"></i></span>\n" +
                    "<span class=\"btn icon smaller\" data-action=\"unlink\" title=\"Unlink\"><i class=\"fas fa-unlink\"></i></span>" +
                "</div>\n" +
                "<div class=\"box ml-auto border-left-0 bg-light\">" +
                    "<span class=\"btn icon\" data-action=\"code\" title=\"Show HTML-Code\"><i class=\"fas fa-code\"></i></span>" +
                "</div>" +
            "</div>";

        /// <summary>
        /// Sequence numbers stay constant per call site so the renderer can diff frames. The
        /// disabled branch uses 17 and the enabled branch uses 18 to 21, so toggling IsDisabled
        /// replaces the visual pane rather than patching it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-control-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pos-rel");

            if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
            {
                builder.OpenElement(4, "label");
                builder.AddAttribute(5, "class", "form-control-label");
                // The label's for attribute targets the HTML textarea, because that element is the
                // one that carries Id.
                builder.AddAttribute(6, "for", Id);
                builder.AddContent(7, LabelCaption);
                builder.CloseElement();
            }

            builder.OpenElement(8, "div");
            // ElemId on the editor container is the key that is passed to every script call and
            // matched in CallAfterSetValue.
            builder.AddAttribute(9, "id", ElemId);
            builder.AddAttribute(10, "class", "editor border rounded shadow-sm");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "toolbar border rounded shadow-sm " + (HideTools ? "d-none" : "") + " " + (IsDisabled ? "unclickable" : ""));
            builder.AddMarkupContent(13, toolbarFormatMarkup);
            builder.AddMarkupContent(14, toolbarEditMarkup);
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "content-area");

            if (IsDisabled)
            {
                // When disabled, the visual pane is plain markup with no contenteditable attribute
                // and no keyup handler, so it cannot be typed into. The toolbar also gets
                // "unclickable".
                builder.AddMarkupContent(17, "<div class=\"visuell-view\"></div>");
            }
            else
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "visuell-view");
                builder.AddAttribute(20, "contenteditable");
                // Each key release in the visual pane only names the editor by ElemId; the text
                // itself does not travel with this call.
                builder.AddAttribute(21, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, changeTextInput));
                builder.CloseElement();
            }

            builder.OpenElement(22, "textarea");
            builder.AddAttribute(23, "id", Id);
            // AdditionalAttributes are spread before class, disabled and the handlers. With
            // duplicate names the later attribute wins, so a caller's class is replaced, while a
            // caller's id overrides Id.
            builder.AddMultipleAttributes(24, AdditionalAttributes);
            builder.AddAttribute(25, "class", "html-view " + cssClass);
            builder.AddAttribute(26, "disabled", IsDisabled);
            builder.AddAttribute(27, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, changeHtmlInput));
            builder.AddAttribute(28, "value", BindConverter.FormatValue(CurrentValueAsString));
            // The binder writes through CurrentValueAsString, so TryParseValueFromString runs and
            // the EditContext is notified. SetUpdatesAttributeName tells the renderer that this
            // event changes value, which keeps the DOM and the render tree in step.
            builder.AddAttribute(29, "oninput", EventCallback.Factory.CreateBinder(this, value => CurrentValueAsString = value, CurrentValueAsString));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "pos-rel");
            builder.OpenElement(32, "div");
            // With HideErrorSpace false, the message is absolutely positioned and the spacer below
            // reserves py-3 room. With it true, the spacer shrinks to py-1.
            builder.AddAttribute(33, "class", "invalid-feedback  " + (!HideErrorSpace ? "pos-abs" : ""));
            builder.OpenComponent<ValidationMessage<string>>(34);
            builder.AddAttribute(35, "For", ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", !HideErrorSpace ? "py-3" : "py-1");
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override Task OnInitializedAsync()
        {
            // Both ids must exist before the first render: Id links the label to the textarea, and
            // ElemId is what the script calls and CallAfterSetValue rely on.
            if (string.IsNullOrEmpty(Id))
            {
                Id = GuidHelper.RandomNoHexString();
            }

            if (string.IsNullOrEmpty(ElemId))
            {
                ElemId = GuidHelper.RandomNoHexString();
            }

            return base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The handler is attached once, on first render and before the editor is defined
                // in the browser, and it stays attached until Dispose.
                JsInvokeService.CallAfterRichTextBoxSetValueFn += CallAfterSetValue;
                // Value is passed as the starting content and can be null when the model field is
                // null.
                await jsRuntime.InvokeVoidAsync("defineRichTextBox", ElemId, Value);
            }
        }

        /// <summary>
        /// Null becomes an empty string, so the textarea never receives a null value.
        /// </summary>
        protected override string? FormatValueAsString(string? value) => value?.ToString() ?? "";

        /// <summary>
        /// Any string is accepted as it is and null becomes empty. The message is always empty, so
        /// this component never adds a parse error of its own.
        /// </summary>
        protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out string result, out string? validationErrorMessage)
        {
            try
            {
                result = value is null ? "" : value;
            }
            catch (Exception)
            {
                result = "";
            }

            validationErrorMessage = "";

            return true;
        }

        private async Task changeTextInput(KeyboardEventArgs e)
        {
            await jsRuntime.InvokeVoidAsync("changeTextInput", ElemId);
        }

        private async Task changeHtmlInput(KeyboardEventArgs e)
        {
            await jsRuntime.InvokeVoidAsync("changeHtmlInput", ElemId);
        }

        private void CallAfterSetValue(string param)
        {
            // The payload is a JSON object with id and value members, for example
            // {"id":"a1","value":"<p>Hi</p>"}. Since every box shares one event, a payload whose
            // id differs from this ElemId is ignored.
            var pm = JsonSerializer.Deserialize<JsonObject>(param)!;
            var id = pm["id"]!.ToString()!;
            var value = pm["value"]!.ToString()!;

            if (id == ElemId)
            {
                // Setting CurrentValue goes through InputBase, which raises ValueChanged and
                // notifies the EditContext only when the value differs. StateHasChanged then
                // re-renders the textarea with the new text.
                CurrentValue = value;

                StateHasChanged();
            }
        }

        /// <summary>
        /// Removes the static event subscription. Without this, the shared handler would keep a
        /// reference to this component after it is gone. InputBase's own disposal, which calls
        /// this, also removes its edit context subscription.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            JsInvokeService.CallAfterRichTextBoxSetValueFn -= CallAfterSetValue;
        }
    }
}
