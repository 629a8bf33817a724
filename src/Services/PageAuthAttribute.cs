/*
 * Tags a component class with a page code. When constructed, it checks that code against the
 * static valid menu list, ignoring case. If the code is absent, it calls
 * navigationManager?.NavigateTo with "/pagenotfound".
 */
using Microsoft.AspNetCore.Components;
using CalbeNex.StaticValueServices;

namespace CalbeNex.Services;

[AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
public class PageAuthAttribute : System.Attribute
{
    public string PageCode { get; set; } = "";
    [Inject]
    NavigationManager? navigationManager { get; set; }

    public PageAuthAttribute(string PageCode)
    {
        this.PageCode = PageCode;
        if (!ZennemexBlazorStaticValueService.ValidMenuList.Contains(PageCode, StringComparer.OrdinalIgnoreCase))
            navigationManager?.NavigateTo("/pagenotfound", false, false);
    }
}
