/*
 * Renders a dismissible toast banner driven by NotificationService events. On initialization it
 * subscribes its Show and Hide methods to the service. Show stores the message and kind, makes the
 * banner visible, re-renders, then hides it after five seconds. The kind letter picks a Bootstrap
 * background class, and the close icon calls Hide at once.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CalbeNex.Notification;

public class ZennemexNotification : ComponentBase
{
    protected bool isVisible { get; set; } = false;
    [Inject] NotificationService? notificationService { get; set; }
    protected string message { get; set; } = "";
    protected string type { get; set; } = "M";
    /// <summary>
    /// An unrecognised kind letter maps to an empty string, leaving only the fixed classes on the
    /// banner.
    /// </summary>
    string bgColorClass
    {
        get
        {
            var bg = "";
            switch (type)
            {
                case "M":
                    bg = "bg-success"; break;
                case "E":
                    bg = "bg-danger"; break;
                case "W":
                    bg = "bg-warning"; break;
            }
            return bg;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While hidden the component emits no markup at all.
        if (!isVisible)
            return;

        // The sequence numbers 0 to 10 are fixed per source position, so the renderer's diff can
        // match elements across renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex m-2 p-2 shadow rounded text-white " + bgColorClass);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "mx-3 py-1");
        builder.AddContent(6, message);
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "py-1 pe-2 cursor-pointer");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddMarkupContent(10, "<i class=\"fa-solid fa-times\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        notificationService!.OnShow += Show;
        notificationService!.OnHide += Hide;
    }

    /// <summary>
    /// Being async void, it matches the Action&lt;string,string&gt; event signature, so the raiser
    /// does not wait for the five-second delay.
    /// </summary>
    public async void Show(string msg, string t)
    {
        message = msg;
        type = t;
        isVisible = true;
        StateHasChanged();
        await Task.Delay(5000);
        Hide();
    }

    public void Hide()
    {
        isVisible = false;
        message = "";
        StateHasChanged();
    }

    private void Close()
    {
        Hide();
    }
}
