/*
 * Writes an object to the browser console through JS interop, using either a runtime passed by the
 * caller or one held statically. Neither overload awaits the call.
 */
using Microsoft.JSInterop;

namespace CalbeNex.Services;

public static class Log
{
    public static void Write(IJSRuntime jsRuntime, object data)
    {
        jsRuntime.InvokeVoidAsync("console.log", data);
    }
    public static void Write(object data)
    {
        StaticValueServices.ZennemexBlazorStaticValueService.jRuntime.InvokeVoidAsync("console.log", data);
    }
}
