/*
 * Test host standing in for the application's edit dialog. Its helpers add the same Value,
 * ValueChanged and ValueExpression attributes a two-way bind would. A component under test
 * therefore reads and writes a real model field. It also takes part in validation of that field.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace CalbeNex.Tests.Controls;

/// <summary>A page holding an EditForm (with DataAnnotationsValidator) over Model; Body places the inputs.</summary>
public class FormPage : ComponentBase
{
    [Parameter] public object Model { get; set; } = default!;
    [Parameter] public Func<FormPage, RenderFragment> Body { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<EditForm>(0);
        b.AddAttribute(1, "Model", Model);
        // EditForm renders this content with its EditContext, and Body is called again on every
        // render, so Value is read fresh from the model each time.
        b.AddAttribute(2, "ChildContent", (RenderFragment<EditContext>)(_ => c =>
        {
            c.OpenComponent<DataAnnotationsValidator>(0);
            c.CloseComponent();
            c.AddContent(1, Body(this));
        }));
        b.CloseComponent();
    }

    /// <summary>What @bind-Value="field" writes: Value, ValueChanged (re-rendering this page), ValueExpression.</summary>
    public RenderFragment Bind<TComp, TValue>(Expression<Func<TValue>> field, params (string Name, object? Value)[] ps) where TComp : IComponent => b =>
    {
        // Builds a setter from the field expression, e.g. () => m.Choice becomes v => m.Choice =
        // v, so the expression body must be assignable, such as a property access.
        var v = Expression.Parameter(typeof(TValue));
        var set = Expression.Lambda<Action<TValue>>(Expression.Assign(field.Body, v), v).Compile();
        b.OpenComponent<TComp>(0);
        b.AddAttribute(1, "Value", field.Compile()());
        b.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create(this, set));
        b.AddAttribute(3, "ValueExpression", field);
        // Every extra parameter reuses sequence number 4; each one still becomes its own
        // attribute.
        foreach (var (name, value) in ps) b.AddAttribute(4, name, value);
        b.CloseComponent();
    };

    /// <summary>Bind, plus ValidationFor set to the same field, as the edit dialog writes it.</summary>
    public RenderFragment Input<TComp, TValue>(Expression<Func<TValue>> field, params (string Name, object? Value)[] ps) where TComp : IComponent =>
        Bind<TComp, TValue>(field, [.. ps, ("ValidationFor", field)]);
}
