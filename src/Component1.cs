/*
 * Renders one fixed block of markup naming the library; it has no parameters or state, so every
 * instance shows identical content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CalbeNex
{
    /// <summary>
    /// Sample component of the library.
    /// </summary>
    public class Component1 : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The whole block goes in as a single raw markup frame.
            builder.AddMarkupContent(0,
                "<div class=\"my-component\">\r\n" +
                "    This component is defined in the <strong>CalbeNex</strong> library.\r\n" +
                "</div>");
        }
    }
}
