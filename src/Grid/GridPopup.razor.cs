/*
 * Renders a modal shell with a title, a close button and child content, and shows or hides it by
 * adding or removing a "show" CSS class on the element whose id is Name, using a JavaScript eval
 * call. Name defaults to a random id; getElementById returns the first match, so each popup on a
 * page needs a distinct Name. Show and Hide return void, so callers cannot await the class change.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using ZennemexNetShared.Services;

namespace CalbeNex.Grid
{
    public class GridPopup : ComponentBase
    {
        [Inject] IJSRuntime jsRuntime { get; set; } = default!;
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string Name { get; set; } = GuidHelper.RandomNoHexString();
        [Parameter] public string Title { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", Name);
            builder.AddAttribute(2, "class", "custom-modal");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "w-100 bg-white rounded-3 p-3 shadow custom-modal-content");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex justify-content-between border-bottom mb-3");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "fs-125 b-500 pt-2");
            builder.AddContent(9, Title);
            builder.CloseElement();
            // An empty middle child of the justify-content-between row, placed between the title
            // and the close button.
            builder.AddMarkupContent(10, "<div></div>");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "btn btn-white");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Hide));
            builder.AddMarkupContent(14, "<i class=\"fa-solid fs-140 fa-xmark\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddContent(16, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        public async void Show()
        {
            // Builds a script that looks the element up by Name and adds the show class; Hide
            // below builds the same lookup with remove.
            string s = " document.getElementById(\"" + Name + "\").classList.add(\"show\");";
            await jsRuntime.InvokeVoidAsync("eval", s);
        }

        public async void Hide()
        {
            string s = " document.getElementById(\"" + Name + "\").classList.remove(\"show\");";
            await jsRuntime.InvokeVoidAsync("eval", s);
        }
    }
}
