/*
 * Tracks whether a modal is open through a flag that JavaScript sets: true when the list it passes
 * is not empty.
 */
using Microsoft.JSInterop;

namespace CalbeNex.Services;

public static class ModalService
{
    public static bool IsModalOpen = false;
    [JSInvokable]
    public static void CallCSOnModalChange(string[] list)
    {
        IsModalOpen = list.Length == 0 ? false : true;
    }
}
