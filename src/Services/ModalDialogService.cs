/*
 * Opens and closes a named modal by calling the JavaScript functions ShowModal and HideModal,
 * without awaiting either interop call.
 */
using Microsoft.JSInterop;

namespace CalbeNex.Services;

public class ModalDialogService
{
    private IJSRuntime jsRuntime;

    public ModalDialogService(IJSRuntime jsRuntime)
    {
        this.jsRuntime = jsRuntime;
    }
    public void Show(string modalname)
    {
        jsRuntime.InvokeVoidAsync("ShowModal", modalname);
    }
    public void Hide(string modalname)
    {
        jsRuntime.InvokeVoidAsync("HideModal", modalname);
    }
}
