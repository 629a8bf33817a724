/*
 * Code-behind for a column header cell. It reads the shared sort and filter state on Item.Grid and
 * changes it, then calls BindGrid to reload. Filtering goes through ColumnService.SetFilter, and
 * sorting cycles SortBy for the clicked column.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ZennemexNetShared.Enumerators;

namespace CalbeNex.Grid
{
    public partial class ColumnDisplay : ComponentBase
    {
        [Parameter]
        public Column Item { get; set; } = null!;
        /// <summary>
        /// Matches either name because clickSort stores the resolved name, which can differ from
        /// Property.
        /// </summary>
        private bool isSortColumn { get => actualPropertyName == Item.Grid.SortColumn || Item.Property == Item.Grid.SortColumn; }
        /// <summary>
        /// Local sources key filters by Property and other sources by Id, so both keys are checked.
        /// </summary>
        private bool isFilterColumn { get => Item.Grid.FilterList.ContainsKey(Item.Id) || Item.Grid.FilterList.ContainsKey(Item.Property); }
        private string alignmentCssClass
        {
            get
            {
                var result = "";
                // Center and Right both yield "text-center"; any other alignment yields no class.
                switch (Item.Alignment)
                {
                    case ColumnAlignment.Center:
                    case ColumnAlignment.Right:
                        result = "text-center";
                        break;
                }

                return result;
            }
        }
        private string inputType { get => ColumnService.GetInputType(Item); }
        private string actualPropertyName { get => ColumnService.GetActualPropertyName(Item); }
        private void pressEnter(KeyboardEventArgs e)
        {
            if ((e.Code == "Enter" || e.Code == "NumpadEnter"))
            {
                ClickFilter();
            }
        }
        private void ClickFilter()
        {
            ColumnService.SetFilter(Item);
            Item.Grid.BindGrid();
        }
        /// <summary>
        /// Clearing both inputs makes SetFilter remove this column's entry before the grid rebinds.
        /// </summary>
        private void clickFilterClear()
        {
            Item._FilterWord = "";
            Item._FilterBoolVal = null;
            ClickFilter();
        }

        /// <summary>
        /// Clicking the current sort column cycles A → D → "" → A, while any other column starts at
        /// "A". The previous SortColumn is saved before the overwrite so the comparison can tell
        /// which case applies.
        /// </summary>
        private void clickSort()
        {
            string wSortColumn = Item.Grid.SortColumn;
            Item.Grid.SortColumn = actualPropertyName;
            if (wSortColumn == Item.Grid.SortColumn)
            {
                switch (Item.Grid.SortBy)
                {
                    case "A":
                        Item.Grid.SortBy = "D";
                        break;
                    case "D":
                        Item.Grid.SortBy = "";
                        break;
                    case "":
                        Item.Grid.SortBy = "A";
                        break;
                }
            }
            else
            {
                Item.Grid.SortBy = "A";
            }

            Item.Grid.BindGrid();
        }
    }
}
