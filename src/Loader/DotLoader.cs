/*
 * Renders a loading indicator of three dots in a flex row; it takes no parameters and holds no
 * state, so its output never changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CalbeNex.Loader
{
    /// <summary>
    /// Represents a small loader made of three growing dots.
    /// </summary>
    public class DotLoader : ComponentBase
    {
        /// <summary>
        /// Renders the three dots.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each dot has role status and its own visually hidden Loading label for assistive
            // technology; all three go in as one raw markup frame at sequence 0.
            builder.AddMarkupContent(0,
                "<div class=\"d-flex\">" +
                "<div class=\"spinner-grow text-secondary mx-1\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div>\r\n" +
                "    <div class=\"spinner-grow text-secondary mx-1\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div>\r\n" +
                "    <div class=\"spinner-grow text-secondary mx-1\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div>" +
                "</div>");
        }
    }
}
