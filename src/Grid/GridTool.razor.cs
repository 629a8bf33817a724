/*
 * Toolbar component whose edit-columns and export actions only forward to the parent's callbacks.
 * Flags control whether the column editing option shows, and a RightSection slot lets the parent
 * add content.
 */
using Microsoft.AspNetCore.Components;
using System;

namespace CalbeNex.Grid
{
    public partial class GridTool : ComponentBase
    {
        [Parameter]
        public bool HasEditColumn { get; set; } = false;
        [Parameter]
        public RenderFragment? RightSection { get; set; }
        [Parameter]
        public EventCallback OnClickEditColumns { get; set; }
        [Parameter]
        public EventCallback OnClickExport { get; set; }
        [Parameter]
        public bool HideEditColumnSettings { get; set; } = false;
        /// <summary>
        /// InvokeAsync on a callback the parent never set completes without doing anything.
        /// </summary>
        private async void ClickEditColumns()
        {
            await OnClickEditColumns.InvokeAsync();
        }

        private async void ClickExport()
        {
            await OnClickExport.InvokeAsync();
        }
    }
}
