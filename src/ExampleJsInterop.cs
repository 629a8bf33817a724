using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace CalbeNex
{
    /// <summary>
    /// Wraps a JavaScript module that is loaded on demand.
    /// </summary>
    public class ExampleJsInterop : IAsyncDisposable
    {
        private readonly Lazy<Task<IJSObjectReference>> moduleTask;

        public ExampleJsInterop(IJSRuntime jsRuntime)
        {
            // Lazy ensures the module import starts only on first use and is shared by all later
            // calls.
            moduleTask = new Lazy<Task<IJSObjectReference>>(() => jsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/CalbeNex/exampleJsInterop.js").AsTask());
        }

        /// <summary>
        /// Shows a browser prompt and returns the entered text.
        /// </summary>
        public async ValueTask<string> Prompt(string message)
        {
            var module = await moduleTask.Value;
            return await module.InvokeAsync<string>("showPrompt", message);
        }

        public async ValueTask DisposeAsync()
        {
            // Skips disposal when no call ever loaded the module, so disposing never triggers an
            // import.
            if (moduleTask.IsValueCreated)
            {
                var module = await moduleTask.Value;
                await module.DisposeAsync();
            }
        }
    }
}
