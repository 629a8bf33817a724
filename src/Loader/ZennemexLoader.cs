using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CalbeNex.Services;

namespace CalbeNex.Loader
{
    /// <summary>
    /// Represents a loader component that shows a spinner with an overlay while loading requests are pending.
    /// </summary>
    public class ZennemexLoader : ComponentBase, IDisposable
    {
        #region Declarations

        /// <summary>
        /// Number of pending show requests.  
        /// The loader stays visible as long as this is greater than zero.  
        /// </summary>
        private int loaderCount;

        /// <summary>
        /// Service raising the show and hide notifications.
        /// </summary>
        [Inject]
        private LoadingService loadingService { get; set; } = default!;

        /// <summary>
        /// Indicates whether the loader is currently visible.
        /// </summary>
        protected bool isVisible => loaderCount > 0;
        #endregion

        #region Render

        /// <summary>
        /// Renders the spinner and the overlay when the loader is visible.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The counter, not a flag, decides visibility, so overlapping requests keep the loader
            // up until the last one is hidden.
            if (isVisible)
            {
                builder.AddMarkupContent(0,
                    "<div class=\"fixed delayshow\">" +
                    "<div class=\"d-flex m-3 py-3 px-4 shadow bg-white rounded\">" +
                    "<div class=\"spinner-border text-primary\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div>\r\n" +
                    "            <div class=\"ms-3 pt-1\">Processing....</div>" +
                    "</div></div>");
                // The overlay is rendered as a separate component after the spinner markup, so it
                // exists only while the loader is visible.
                builder.OpenComponent<LoaderOverlay>(1);
                builder.CloseComponent();
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Subscribes to the loading service notifications.
        /// </summary>
        protected override void OnInitialized()
        {
            // Handlers are added on every initialization and removed in Dispose, so the service
            // keeps no reference to a removed component.
            loadingService.OnShow += ShowSpinner;
            loadingService.OnHide += HideSpinner;
        }

        /// <summary>
        /// Registers a pending request and refreshes the view.
        /// </summary>
        public void ShowSpinner()
        {
            loaderCount++;
            // Notifications may arrive outside the renderer's context, so the refresh is
            // marshalled through InvokeAsync rather than called directly.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Releases a pending request and refreshes the view.
        /// </summary>
        public void HideSpinner()
        {
            loaderCount--;
            // Extra hide calls are clamped at zero, so a later show still makes the loader visible
            // after one increment.
            loaderCount = loaderCount < 0 ? 0 : loaderCount;
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Unsubscribes from the loading service notifications.
        /// </summary>
        public void Dispose()
        {
            loadingService.OnShow -= ShowSpinner;
            loadingService.OnHide -= HideSpinner;
        }
        #endregion
    }
}
