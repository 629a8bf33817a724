using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CalbeNex.Loader
{
    /// <summary>
    /// Represents the fixed overlay shown behind the loader.
    /// </summary>
    public class LoaderOverlay : ComponentBase
    {
        /// <summary>
        /// Renders the overlay.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only the styling of this class positions the overlay; the element has no content.
            builder.AddMarkupContent(0, "<div class=\"fixed-overlay\"></div>");
        }
    }
}
