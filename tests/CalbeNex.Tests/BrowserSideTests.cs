/*
 * Renders the modal and the rich-text box with bUnit and checks the script calls they make and the
 * static callbacks a script would invoke.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using CalbeNex.Controls;
using CalbeNex.Modal;
using CalbeNex.Services;
using CalbeNex.StaticValueServices;

namespace CalbeNex.Tests;

public class BrowserSideTests : BunitContext
{
    /// <summary>
    /// Loose mode answers every script call with a default value and still records it for
    /// VerifyInvoke.
    /// </summary>
    public BrowserSideTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    [Fact]
    public void ModalDialog_ShowAndHideCallTheScript_AndTheOpenListSetsIsModalOpen()
    {
        Services.AddScoped<ModalDialogService>();
        var modal = Render<ZennemexModal>(p => p.Add(x => x.Name, "dlg"));

        Services.GetRequiredService<ModalDialogService>().Show("dlg");
        // Show is expected to call ShowModal, and a click on the modal's button to call HideModal,
        // each with the modal's name.
        modal.Find(".btn").Click();
        Assert.Equal("dlg", JSInterop.VerifyInvoke("ShowModal").Arguments[0]);
        Assert.Equal("dlg", JSInterop.VerifyInvoke("HideModal").Arguments[0]);

        // The callback gets the names of the open modals, and IsModalOpen follows whether that
        // list is empty.
        ModalService.CallCSOnModalChange(["dlg"]);
        Assert.True(ModalService.IsModalOpen);
        ModalService.CallCSOnModalChange([]);
        Assert.False(ModalService.IsModalOpen);
    }

    class Doc { public string? Body { get; set; } }

    [Fact]
    public async Task RichTextBox_TakesTheValueTheScriptReportsForItsOwnEditorOnly()
    {
        var doc = new Doc();
        var box = Render<ZennemexRichTextBox>(p => p
            .AddCascadingValue(new EditContext(doc))
            .Bind(x => x.Value, doc.Body, v => doc.Body = v, () => doc.Body)
            .Add(x => x.ValidationFor, () => doc.Body));
        var elemId = box.Find(".editor").Id;
        Assert.Equal(elemId, JSInterop.VerifyInvoke("defineRichTextBox").Arguments[0]);

        // A report is matched by the editor element's id, the one passed to defineRichTextBox, so
        // a report for another id leaves the bound value null.
        await box.InvokeAsync(() => JsInvokeService.AfterRichTextBoxSetValue("{\"id\":\"other\",\"value\":\"y\"}"));
        Assert.Null(doc.Body);
        await box.InvokeAsync(() => JsInvokeService.AfterRichTextBoxSetValue("{\"id\":\"" + elemId + "\",\"value\":\"<b>x</b>\"}"));
        Assert.Equal("<b>x</b>", doc.Body);
    }
}
