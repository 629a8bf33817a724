/*
 * Lets the user move columns between a hidden list and a displayed list through a JavaScript
 * drag-and-drop helper, then writes the resulting visibility and order back onto the Column
 * objects and reports them through OnSorted. Both lists are filled from Columns only after the
 * first render, so the first render shows two empty lists. Drops are reported through the static
 * JsInvokeService.CallAfterSortableDropValueFn event, which this instance subscribes to after the
 * first render and unsubscribes from in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using CalbeNex.StaticValueServices;
using ZennemexNetShared.Services;

namespace CalbeNex.Grid
{
    public class EditColumn : ComponentBase, IDisposable
    {
        [Inject] IJSRuntime jsRuntime { get; set; } = default!;
        [Parameter] public List<Column>? Columns { get; set; }
        [Parameter] public EventCallback<List<Column>> OnSorted { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md-6");
            builder.AddMarkupContent(6, "<div class=\"fs-110 b-500\">Hiddden Columns</div>");
            builder.OpenElement(7, "ul");
            builder.AddAttribute(8, "id", Id + "-from");
            builder.AddAttribute(9, "class", "sortable-list");
            // Each li gets the column's Id so the drag-and-drop side can report the displayed
            // order as a list of those ids.
            foreach (var cl in fromList)
            {
                builder.OpenElement(10, "li");
                builder.AddAttribute(11, "class", "sortable-item list-group-item");
                builder.AddAttribute(12, "id", cl.Id);
                builder.AddMarkupContent(13, "<i class=\"fa-solid fa-list-ul me-3\"></i> ");
                builder.AddContent(14, cl.Title.Length > 0 ? cl.Title : cl.Property);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "col-md-6");
            builder.AddMarkupContent(17, "<div class=\"fs-110 b-500\">Displayed Columns</div>");
            builder.OpenElement(18, "ul");
            builder.AddAttribute(19, "id", Id + "-to");
            builder.AddAttribute(20, "class", "sortable-list");
            foreach (var cl in toList)
            {
                builder.OpenElement(21, "li");
                builder.AddAttribute(22, "class", "sortable-item list-group-item");
                builder.AddAttribute(23, "id", cl.Id);
                builder.AddMarkupContent(24, "<i class=\"fa-solid fa-list-ul me-3\"></i> ");
                builder.AddContent(25, cl.Title.Length > 0 ? cl.Title : cl.Property);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "text-center");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "btn btn-app");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSet));
            builder.AddMarkupContent(31, "<i class=\"fa-solid fa-check me-2\"></i> Set");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Columns must be set before the first render completes; a null list throws here.
                fromList = Columns!.Where(x => x.IsVisible == false).ToList();
                toList = Columns!.Where(x => x.IsVisible == true).ToList();
                // The lists were filled after the first render, so a second render is needed to
                // show them.
                StateHasChanged();

                // The event is static and shared by every instance, which is why Dispose must
                // remove this handler.
                JsInvokeService.CallAfterSortableDropValueFn += CallAfterSetValue;
                await Task.Delay(300);
                // Both ul ids carry this instance's Id, so the drag-and-drop setup reaches only
                // this editor's two lists.
                await jsRuntime.InvokeVoidAsync("ConfigDragAndDrop", Id + "-from", Id + "-to");
            }
        }
        /// <summary>
        /// param is a JSON object whose "id" names the dropped-on list and whose "value" array
        /// holds item ids in display order; blank entries are dropped.
        /// </summary>
        void CallAfterSetValue(string param)
        {
            var pm = JsonSerializer.Deserialize<JsonObject>(param)!;
            // Every editor hears each drop; only the one whose list was dropped on takes its ids.
            if (pm["id"]!.ToString() != Id + "-to") return;
            touched = true;
            sortedList = pm["value"]!.AsArray().Select(x => x?.ToString() ?? "").Where(x => x.Length > 0).ToList();
        }

        bool touched = false;
        List<string> sortedList = new List<string>();
        /// <summary>
        /// Example: with sortedList [b, a], column b gets OrderNo 0, a gets 1, and a column c that
        /// is absent gets IsVisible false with OrderNo -1. If no drop was recorded, Columns are
        /// reported unchanged. The OnSorted call is not awaited.
        /// </summary>
        public void OnSet()
        {
            if (touched)
            {
                foreach (var cl in Columns!)
                {
                    int i = sortedList.IndexOf(cl.Id);
                    cl.IsVisible = i > -1;
                    cl.OrderNo = i;
                }
                OnSorted.InvokeAsync(Columns);
            }
            else
            {
                OnSorted.InvokeAsync(Columns);
            }
        }

        /// <summary>
        /// Random per instance and used as the prefix of both list ids, so several editors on one
        /// page keep separate lists and drop events.
        /// </summary>
        string Id = GuidHelper.RandomNoHexString();
        List<Column> fromList = new List<Column>();
        List<Column> toList = new List<Column>();

        public void Dispose()
        {
            JsInvokeService.CallAfterSortableDropValueFn -= CallAfterSetValue;
        }
    }
}
