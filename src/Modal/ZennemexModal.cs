/*
 * Renders a dialog shell: an outer div whose id is Name with the custom-modal class, a header with
 * Title and a close button, and ChildContent below. It keeps no open state of its own and renders
 * the same markup on every pass, so showing and hiding go through ModalDialogService by Name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CalbeNex.Services;

namespace CalbeNex.Modal
{
    /// <summary>
    /// A named dialog, hidden until ModalDialogService.Show(Name) and closed by its x or Hide(Name).
    /// </summary>
    public class ZennemexModal : ComponentBase
    {
        [Inject] ModalDialogService modalDialogService { get; set; } = default!;
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string Name { get; set; } = "";
        [Parameter] public string Title { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed constants, so the renderer can match each frame
            // across renders.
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
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "btn btn-white");
            // The callback is bound to this component, so it re-renders after the click; Hide gets
            // the Name current at click time.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => modalDialogService.Hide(Name)));
            builder.AddMarkupContent(13, "<i class=\"fa-solid fs-140 fa-xmark\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddContent(15, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
