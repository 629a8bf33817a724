/*
 * Holds static entry points that JavaScript calls through JS interop. Each entry point forwards
 * its argument to a C# event or to BackButtonService and does nothing when no handler is
 * subscribed. Extension helpers check ValueText lists for a given value or for positive values. A
 * static holder keeps the JS runtime and a menu list that other code can reach.
 */
using Microsoft.JSInterop;
using CalbeNex.Models;
using CalbeNex.Services;

namespace CalbeNex.StaticValueServices
{
    public static class JsInvokeService
    {
        public static event Action<string> CallAfterRichTextBoxSetValueFn;

        /// <summary>
        /// Must stay public, static and marked JSInvokable so JavaScript can call it by name
        /// through the interop runtime.
        /// </summary>
        [JSInvokable]
        public static void AfterRichTextBoxSetValue(string param)
        {
            if (CallAfterRichTextBoxSetValueFn is not null)
            {
                CallAfterRichTextBoxSetValueFn(param);
            }
        }

        public static event Action<string> CallAfterSortableDropValueFn;

        [JSInvokable]
        public static void AfterSortableDropValue(string param)
        {
            if (CallAfterSortableDropValueFn is not null)
            {
                CallAfterSortableDropValueFn(param);
            }
        }

        [JSInvokable]
        public static void HandlePopStateEvent(bool isprevent)
        {
            // The bool from OnBackClick is discarded, so JavaScript receives no value back.
            BackButtonService.OnBackClick(isprevent);
        }

        [JSInvokable]
        public static void CallCSOnMediaChange(string media)
        {
        }
    }


    public static class OtherStaticValueServices
    {
        /// <summary>
        /// آیا لیست شامل مقدار مورد نظر می باشد
        /// </summary>
        /// <param name="value">مقدار مورد نظر</param>
        public static bool HasValue(this List<ValueText> list, dynamic value)
        {
            // Because value is dynamic, equality is resolved at runtime on the actual types of
            // both operands.
            return list.Where(x => x.Value == value).Any();
        }

        public static bool HasValue(this List<ValueTextParent> list, dynamic value)
        {
            // True if a top-level item or any of its direct children matches; deeper levels are
            // not searched.
            return list.Where(x => x.Value == value || x.Children.Where(y => y.Value == value).Any()).Any();
        }

        public static bool HasItems(this List<ValueText> list)
        {
            // The cast throws at runtime if a Value cannot be converted to int.
            return list.Where(x => (int)x.Value > 0).Any();
        }

        public static bool HasItems(this List<ValueTextParent> list)
        {
            // An item counts only if its own Value is positive and at least one of its children's
            // Values is positive too.
            return list.Where(x => (int)x.Value > 0 && x.Children.Where(y => (int)y.Value > 0).Any()).Any();
        }

    }

    public static class ZennemexBlazorStaticValueService
    {
        /// <summary>
        /// Null until it is assigned elsewhere, so callers must set it before they use it.
        /// </summary>
        public static IJSRuntime jRuntime { get; set; } = null;
        public static List<string> ValidMenuList = new List<string>();
    }
}
