using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace CalbeNex.Services;

/// <summary>
/// Renders a Blazor component type to an HTML string outside the browser using an injected
/// HtmlRenderer. The two public overloads build a ParameterView, either empty or from a
/// name-to-value dictionary. They pass it to a private method that performs the render on the
/// renderer's dispatcher.
/// </summary>
public class BlazorRendererTest
{
    private readonly HtmlRenderer _htmlRenderer;

    public BlazorRendererTest(HtmlRenderer htmlRenderer)
    {
        _htmlRenderer = htmlRenderer;
    }
    public Task<string> RenderComponent<T>() where T : IComponent
    {
        var parameterView = ParameterView.Empty;
        return RenderComponent<T>(parameterView);
    }
    public Task<string> RenderComponent<T>(Dictionary<string, object?> dictionary) where T : IComponent
    {
        var parameterView = ParameterView.FromDictionary(dictionary);
        return RenderComponent<T>(parameterView);
    }
    private Task<string> RenderComponent<T>(ParameterView parameters) where T : IComponent
    {
        // HtmlRenderer must render on its Dispatcher, so both the render and the conversion to an
        // HTML string run inside this single InvokeAsync call.
        return _htmlRenderer.Dispatcher.InvokeAsync(async () =>
        {
            var output = await _htmlRenderer.RenderComponentAsync(typeof(T), parameters);

            return output.ToHtmlString();
        });
    }
}
