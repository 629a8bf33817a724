/*
 * A grid column that is declared as a component and registers itself with the grid that cascades
 * down to it. On initialization it gets a random Id and passes itself to Grid.AddColumn, and on
 * dispose it calls Grid.RemoveColumn. Its parameters control display, sorting and filtering.
 * _FilterWord and _FilterBoolVal hold the user's filter input until ColumnService.SetFilter reads
 * them.
 */
using Microsoft.AspNetCore.Components;
using ZennemexNetShared.Enumerators;
using System.Linq.Expressions;

namespace CalbeNex.Grid
{
    public class Column : ComponentBase, IDisposable
    {
        public string Id { get; set; } = "";

        /// <summary>
        /// Must be supplied by an enclosing grid; with no cascade, OnInitialized would dereference
        /// a null Grid.
        /// </summary>
        [CascadingParameter]
        public ZennemexGrid Grid { get; set; } = null!;

        [Parameter]
        public string Property { get; set; } = "";
        [Parameter]
        public string Title { get; set; } = "";
        [Parameter]
        public bool Filterable { get; set; } = true;
        [Parameter]
        public bool Sortable { get; set; } = true;
        [Parameter]
        public ColumnAlignment Alignment { get; set; } = ColumnAlignment.Center;
        [Parameter]
        public string CssClass { get; set; } = "";
        [Parameter]
        public string FormatMask { get; set; } = "";
        [Parameter]
        public RenderFragment? HeaderTemplate { get; set; }
        [Parameter]
        public RenderFragment<object>? Template { get; set; }
        [Parameter]
        public ColumnInfo? PropertyInfo { get; set; }
        [Parameter]
        public string HeaderCssClass { get; set; } = "py-3 align-middle";
        [Parameter]
        public Func<object, string, string>? CustomDataFn { get; set; }
        public int OrderNo { get; set; } = 0;
        [Parameter]
        public bool IsVisible { get; set; } = true;
        [Parameter]
        public bool IsMobileTemplate { get; set; } = false;
        /// <summary>
        /// Raw filter text. For Bool columns, SetFilter rebuilds it from _FilterBoolVal before
        /// using it.
        /// </summary>
        public string _FilterWord { get; set; } = "";
        public int? _FilterBoolVal { get; set; }
        protected override void OnInitialized()
        {
            // The Id is assigned before registration so the grid already sees it. SetFilter also
            // uses it as the FilterList key for non-local sources.
            Id = ZennemexNetShared.Services.GuidHelper.RandomNoHexString();
            Grid.AddColumn(this);
        }

        public void Dispose() => Grid.RemoveColumn(this);
    }
}
