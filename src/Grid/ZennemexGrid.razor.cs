/*
 * Backs a Blazor grid component that gathers the column definitions its child columns register,
 * decides which of them to show, and turns filter and sort state into a query handed to the
 * parent. When IsLocalSource is false, BindGrid writes a condition string and an order string into
 * GridParam and raises OnBindParamChange, and the parent supplies the new DataSource. When it is
 * true, FilterDataSource filters the in-memory list instead. Cell text, row css and row style come
 * from each item's AdditionalData JSON or from its reflected properties. Checkbox selection is
 * kept in checkedList and copied into the page through jQuery snippets run by JS eval, and paging
 * is redrawn whenever TotalRecord is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using CalbeNex.Services;
using CalbeNex.StaticValueServices;
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Models;
using ZennemexNetShared.Services;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace CalbeNex.Grid
{
    public partial class ZennemexGrid : ComponentBase
    {
        [Inject] private CalbeNex.Services.IPlatformService platformService { get; set; } = default!;
        [Inject] private ModalDialogService modalDialogService { get; set; } = default!;
        [Inject] private IJSRuntime jsRuntime { get; set; } = default!;
        [Parameter]  public RenderFragment? ZennemexColumns { get; set; }
        /// <summary>
        /// The default is a fresh random string per instance. The value prefixes the DOM ids of the
        /// checkboxes, the scroll target and the floating filter modal, so grids on one page only
        /// get distinct ids when they keep distinct Ids.
        /// </summary>
        [Parameter] public string Id { get; set; } = GuidHelper.RandomNoHexString();
        [Parameter] public string CssClass { get; set; } = "";
        [Parameter] public string HeaderRowCssClass { get; set; } = "";
        /// <summary>
        /// Each item's type must expose an AdditionalData property, because GetPropertyValue,
        /// GetRowCss, GetRowStyle and GetNestedDisplayData all read it by reflection without
        /// checking for it first.
        /// </summary>
        [Parameter] public List<object> DataSource { get; set; } = new List<object>();
        /// <summary>
        /// List&lt;object&gt; keeps the default reference Equals. Because of that, OnParametersSet
        /// resets the selection only when a different list instance arrives; adding or removing
        /// items in the same list keeps the old selection.
        /// </summary>
        private List<object>? _previousDataSource;
        [Parameter] public bool IsLocalSource { get; set; } = false;
        [Parameter] public BindDataParam GridParam { get; set; } = new BindDataParam();
        [Parameter] public EventCallback<BindDataParam> OnBindParamChange { get; set; }
        [Parameter] public bool HidePaging { get; set; }
        [Parameter] public bool HideSerialNoColumn { get; set; }
        [Parameter] public bool HideHeader { get; set; }
        [Parameter] public bool ShowCheckBoxColumn { get; set; }
        [Parameter] public bool ShowFloatingFilter { get; set; }
        [Parameter] public bool IsMobileView { get; set; } = false;
        [Parameter] public bool HideEditColumn { get; set; } = false;
        [Parameter] public RenderFragment? ToolLeftSection { get; set; }
        [Parameter] public RenderFragment? ToolMiddleSection { get; set; }
        [Parameter] public RenderFragment? ToolRightSection { get; set; }
        [Parameter] public RenderFragment? NoDataSection { get; set; }
        [Parameter] public bool HideDefaultHeight { get; set; }
        [Parameter] public EventCallback OnClickExport { get; set; }
        [Parameter] public bool HideTool { get; set; }
        [Parameter] public bool HideEditColumnSettings { get; set; }
        private bool isSetPropertyForMobileView = false;
        [Parameter]
        public bool IsSetPropertyForMobileView
        {
            get
            {
                return isSetPropertyForMobileView;
            }
            // Setting this to true forces the header and serial number column off and the floating
            // filter on. Setting it back to false does not restore those three flags.
            set
            {
                isSetPropertyForMobileView = value;
                if (isSetPropertyForMobileView)
                {
                    HideHeader = true;
                    HideSerialNoColumn = true;
                    ShowFloatingFilter = true;
                }
            }
        }
        [Parameter] public EventCallback<Dictionary<int, bool>> OnCheckChange { get; set; }
        /// <summary>
        /// When this is null, every row can be selected. Rows for which it returns false are left
        /// out of select-all and out of the count that decides the header checkbox.
        /// </summary>
        [Parameter] public Func<object, bool> ShowHideCheckBoxCondition { get; set; }
        [Parameter]
        public bool StopScrollOnBind { get; set; } = false;
        [Parameter]
        public bool HideTopPaging { get; set; } = true;
        /// <summary>
        /// The key names a column property. In local mode the value is text searched for in that
        /// property. In server mode each non-blank value without "#" is wrapped in parentheses and
        /// joined with " and ".
        /// </summary>
        public Dictionary<string, string> FilterList = new Dictionary<string, string>();
        public string SortColumn = "";
        /// <summary>
        /// "A" means ascending and any other non-empty value means descending. An empty value sends
        /// no order at all.
        /// </summary>
        public string SortBy = "";
        private List<Column> Columns { get; set; } = new List<Column>();
        private List<Column> reOrderedColumns { get; set; } = new List<Column>();
        /// <summary>
        /// Mobile view shows only mobile-template columns, and desktop shows only the others.
        /// Visibility comes from the reordered entry with the same Id when there is one, otherwise
        /// from the column itself. The order always comes from the column's own OrderNo.
        /// </summary>
        private List<Column> VisibleColumns()
        {
            return Columns.Where(x =>
                            ((!IsMobileView && !x.IsMobileTemplate) || (IsMobileView && x.IsMobileTemplate)) &&
                            (reOrderedColumns.Find(y => y.Id == x.Id)?.IsVisible ?? x.IsVisible))
            .OrderBy(x => x.OrderNo).ToList();
        }
        /// <summary>
        /// The key is the item's position in DataSource, not its row number on the page, and the
        /// value is its checked state.
        /// </summary>
        private Dictionary<int, bool> checkedList = new Dictionary<int, bool>();
        /// <summary>
        /// A row passes only if every filter's text appears case-insensitively inside that row's
        /// property value, so an empty FilterList passes every row. For example, {"Name":"ab"}
        /// keeps "Cab" and drops "Cob". The result is lazy and runs again on each enumeration.
        /// </summary>
        public IEnumerable<object> FilterDataSource
        {
            get
            {
                if (!IsLocalSource) return DataSource;
                return DataSource.Where(x =>
                {
                    var isMatchedAll = true;
                    foreach (var item in FilterList)
                    {
                        var dataStr = GetPropertyValue(x,item.Key);
                        if (!dataStr.ToLower().Contains(item.Value.ToLower()))
                        {
                            isMatchedAll = false;
                            break;
                        }
                    }
                    return isMatchedAll;
                });
            }
        }
        protected override void OnInitialized() 
        {
            base.OnInitialized();
            // OnInitialized runs after the first parameters are applied, so the modal id already
            // uses the supplied Id.
            floatingFilterModal = Id + "floatingFilterModal";
        }
        protected override void OnParametersSet()
        {
            if (_previousDataSource == null || !_previousDataSource.Equals(DataSource))
            {
                ResetCheckBoxSelection();
                _previousDataSource = DataSource;
            }
        }
        private int totalRecord = 0;
        private int triggerSetPage = 0;
        private Pagination paginationTop { get; set; }
        private Pagination paginationBottom { get; set; }
        private string floatingFilterModal = "";
        [Parameter]
        public int TotalRecord
        {
            get
            {
                return totalRecord;
            }
            set
            {
                totalRecord = value;
                DrawPaging();
            }
        }
        private GridPopup edtColumnPopup { get; set; }
        int ix = 1;
        /// <summary>
        /// Example: FilterList {"a":"Age &gt; 5", "b":"  ", "c":"x#y"} yields Condition "(Age &gt;
        /// 5)". SortColumn "Name" with SortBy "A" yields "Name asc". The parent handler is awaited
        /// before the re-render so that it can replace DataSource first. Local mode skips straight
        /// to the re-render, where FilterDataSource does the filtering.
        /// </summary>
        public async void BindGrid()
        {
            ix = 1;
            if (!IsLocalSource)
            {
                GridParam.Condition = string.Join(" and ", FilterList.Where(x => x.Value.Trim().Length > 0 && x.Value.IndexOf("#") < 0).Select(x => "(" + x.Value + ")"));
                // A SortColumn containing "#" is left out of the order string in the same way as a
                // filter value containing "#".
                GridParam.Order = (SortBy.Length > 0 && SortColumn.IndexOf("#") < 0 ? SortColumn + " " + (SortBy == "A" ? "asc" : "desc") : "");
                await OnBindParamChange.InvokeAsync(GridParam);
            }
            // Gets a new random number below 10000 on each bind.
            triggerSetPage = new Random().Next(10000);
            StateHasChanged();
            ScrollToFirstRow();
            ResetCheckBoxSelection();
        }
        /// <summary>
        /// Clears the header and row checkboxes in the page, then calls CheckboxClicked with no
        /// item. That rebuilds checkedList as false for every selectable row and notifies the
        /// parent with the result.
        /// </summary>
        private async void ResetCheckBoxSelection()
        {
            await jsRuntime.InvokeVoidAsync("eval", "$('#chk_" + Id + "_a').prop('checked', false)");
            await jsRuntime.InvokeVoidAsync("eval", "$('.chk_"+Id+"').prop('checked', false)");
            CheckboxClicked(null,false);
        }
        /// <summary>
        /// The 100 ms delay lets the render finish before the grid's offset is measured. The grid's
        /// scrollable parent is then animated over 300 ms so the grid's top sits 120 px below the
        /// top of the view.
        /// </summary>
        private async void ScrollToFirstRow()
        {
            if (!StopScrollOnBind)
            {
                await Task.Delay(100);
                var jsCode = $@"FindScrollableParent('{Id}').animate({{
                            scrollTop: $('#{Id}').offset().top - 120
                        }}, 300);";
                jsRuntime.InvokeVoidAsync("eval", jsCode);
            }
        }
        public void AddColumn(Column column)
        {
            Columns.Add(column);
            // Columns register while the grid renders its content, so the grid renders again to show them.
            StateHasChanged();
        }
        /// <summary>
        /// Unlike AddColumn, this does not trigger a re-render.
        /// </summary>
        public void RemoveColumn(Column column)
        {
            Columns.Remove(column);
        }
        private void ClickPageNo(int pageno)
        {
            GridParam.PageNumber = pageno;
            BindGrid();
        }
        /// <summary>
        /// The grid goes back to page 1 because the old page number may not exist under the new
        /// page size.
        /// </summary>
        private void ChangePageSize(int pagesize)
        {
            GridParam.PageNumber = 1;
            GridParam.PageSize = pagesize;
            BindGrid();
        }
        /// <summary>
        /// Past page 1 with records present, both paginations are only redrawn at the current page.
        /// Otherwise they get the page size and total again through SetPage.
        /// </summary>
        private void DrawPaging()
        {
            if (paginationTop != null || paginationBottom != null)
            {
                if (GridParam.PageNumber > 1 && TotalRecord > 0)
                {
                    paginationTop?.DrawPaging(GridParam.PageNumber);
                    paginationBottom?.DrawPaging(GridParam.PageNumber);
                }

                else
                {
                    paginationTop?.SetPage(GridParam.PageSize, TotalRecord);
                    paginationBottom?.SetPage(GridParam.PageSize, TotalRecord);
                }
            }
        }
        /// <summary>
        /// checkedValue must be a bool, because it is cast directly. A null item is the header
        /// checkbox, which sets every selectable row to the given state. Any other item toggles
        /// only that row.
        /// </summary>
        private void CheckboxClicked(object item,object checkedValue)
        {
            bool isChecked = (bool)checkedValue;
            if (item == null)
            {
                checkedList.Clear();
                for (var i = 0; i < DataSource.Count; i++)
                {
                    if (ShowHideCheckBoxCondition == null || ShowHideCheckBoxCondition(DataSource[i]))
                    {
                        if (!checkedList.ContainsKey(i))
                        {
                            checkedList.Add(i, isChecked);
                        }
                        else
                        {
                            checkedList[i] = isChecked;
                        }
                        // The DOM id uses the absolute row number. For example, page 3 with size
                        // 10 and i = 0 gives chk_{Id}_21.
                        jsRuntime.InvokeVoidAsync("eval", "$('#chk_" + Id + "_" + (GridParam.PageSize * (GridParam.PageNumber - 1) + i + 1) + "').prop('checked', " + (isChecked ? "true" : "false") + ")");
                    }
                }
                OnCheckChange.InvokeAsync(checkedList);
            }
            else if (ShowHideCheckBoxCondition == null || ShowHideCheckBoxCondition(item))
            {
                // IndexOf finds the first item equal to this one, and that position becomes the
                // key.
                var index = DataSource.IndexOf(item);
                if (!checkedList.ContainsKey(index))
                {
                    checkedList.Add(index, isChecked);
                }
                else
                {
                    checkedList[index] = isChecked;
                }

                // The header checkbox is ticked only when every selectable row has an entry and
                // all entries are true. For example, with 3 selectable rows and 2 entries, the
                // count differs and the header stays unticked.
                if (checkedList.Count != DataSource.Count(x => ShowHideCheckBoxCondition == null || ShowHideCheckBoxCondition(x)) || checkedList.Any(x => !x.Value))
                {
                    jsRuntime.InvokeVoidAsync("eval", "$('#chk_" + Id + "_a').prop('checked', false)");
                }
                else
                {
                    jsRuntime.InvokeVoidAsync("eval", "$('#chk_" + Id + "_a').prop('checked', true)");
                }
                OnCheckChange.InvokeAsync(checkedList);
            }
        }
        /// <summary>
        /// The text is parsed and reformatted by the column's data type, using FormatMask or a
        /// default pattern. Text that does not parse, or a column without PropertyInfo, comes back
        /// unchanged.
        /// </summary>
        private string DisplayData(Column column, object item)
        {
            string retVal = GetPropertyValue(item, column.Property);
            if (column.PropertyInfo == null) return retVal;
            switch (column.PropertyInfo.ColumnDataType)
            {
                case ColumnDataType.Time:
                    // DateTime cannot parse a zero date, so that date is swapped for a real one to
                    // keep the time of day. For example, "0000-00-00 14:30:00" shows as "02:30
                    // PM".
                    if (DateTime.TryParse(retVal.Replace("0000-00-00", "2000-01-01"), out DateTime time))
                    {
                        return time.ToString((column.FormatMask.Length > 0 ? column.FormatMask : "hh:mm tt"));
                    }
                    break;
                case ColumnDataType.DateTimeWithoutSecond:
                    if (DateTime.TryParse(retVal, out DateTime dataTimeWithouSecond))
                    {
                        return dataTimeWithouSecond.ToString((column.FormatMask.Length > 0 ? column.FormatMask : "dd-MMM-yyyy hh:mm tt"));
                    }
                    break;
                case ColumnDataType.Date:
                    if (DateTime.TryParse(retVal, out DateTime date))
                    {
                        return date.ToString((column.FormatMask.Length > 0 ? column.FormatMask : "dd-MMM-yyyy"));
                    }
                    break;
                case ColumnDataType.DateTime:
                    if (DateTime.TryParse(retVal, out DateTime datetime))
                    {
                        return datetime.ToString((column.FormatMask.Length > 0 ? column.FormatMask : "dd-MMM-yyyy hh:mm tt"));
                    }
                    break;
                case ColumnDataType.Integer:
                    if (decimal.TryParse(retVal, out decimal num))
                    {
                        // An empty mask uses the default decimal ToString.
                        return num.ToString((column.FormatMask.Length > 0 ? column.FormatMask : ""));
                    }
                    break;
            }
            return retVal;

        }
        /// <summary>
        /// A name with a dot after its first character goes to GetNestedDisplayData. Otherwise a
        /// key in AdditionalData wins over a real property of the same name. When neither exists,
        /// the result is "".
        /// </summary>
        private string GetPropertyValue(object item, string prop)
        {
            if (prop.IndexOf(".") > 0)
            {
                return GetNestedDisplayData(item, prop);
            }

            string retVal = "";
            var data = item.GetType().GetProperty("AdditionalData").GetValue(item, null);
            if (data is JsonObject jsonObj && jsonObj[prop] != null)
            {
                retVal = jsonObj[prop]?.ToString() ?? "";
            }
            else
            {
                if (item.GetType().GetProperty(prop) != null)
                {
                    var obj = item.GetType().GetProperty(prop).GetValue(item, null);
                    retVal = (obj == null ? "" : obj.ToString());
                }
            }
            return retVal;
        }
        /// <summary>
        /// The row's css class is read from the "RowCss" key of AdditionalData; when it is absent,
        /// the result is empty.
        /// </summary>
        private string GetRowCss(object item)
        {
            var css = "RowCss";
            var data = item.GetType().GetProperty("AdditionalData").GetValue(item, null);
            if (data is JsonObject jsonObj && jsonObj[css] != null)
            {
                return jsonObj[css]?.ToString() ?? "";
            }
            return "";
        }
        private string GetRowStyle(object item)
        {
            var style = "RowStyle";
            var data = item.GetType().GetProperty("AdditionalData").GetValue(item, null);
            if (data is JsonObject jsonObj && jsonObj[style] != null)
            {
                return jsonObj[style]?.ToString() ?? "";
            }
            return "";
        }
        /// <summary>
        /// Only the first two segments are used, so "a.b.c" reads b inside a. Only AdditionalData
        /// is searched, never the item's own properties.
        /// </summary>
        private string GetNestedDisplayData(object item, string prop)
        {
            string retVal = "";
            string[] sp = prop.Split(".");
            string mainProp = sp[0];
            string nestedProp = sp[1];
            var data = item.GetType().GetProperty("AdditionalData").GetValue(item, null);
            if (data is JsonObject jsonObj && jsonObj[mainProp] != null)
            {
                retVal = jsonObj[mainProp]?[nestedProp]?.ToString() ?? "";
            }
            return retVal;
        }
        /// <summary>
        /// Alignments other than Center and Right get no class.
        /// </summary>
        private string AlignmentCssClass(ColumnAlignment alignment)
        {
            var alignClass = "";
            switch (alignment)
            {
                case ColumnAlignment.Center:
                    alignClass = "text-center";
                    break;
                case ColumnAlignment.Right:
                    alignClass = "text-end";
                    break;
            }
            return alignClass;
        }
        private string inputType(Column column) => ColumnService.GetInputType(column);
        /// <summary>
        /// A copy is stored. VisibleColumns then takes each column's visibility from it by Id,
        /// while the order still comes from OrderNo.
        /// </summary>
        private void OnColumnListSorted(List<Column> columns)
        {
            reOrderedColumns = columns.ToList();

            edtColumnPopup?.Hide();
            StateHasChanged();
        }
        private void ClickEditColumns()
        {
            edtColumnPopup?.Show();
        }
        private void ClickFloatingFilter()
        {
            modalDialogService.Show(floatingFilterModal);
        }
        /// <summary>
        /// Each column with a Property goes through ColumnService.SetFilter before the grid
        /// rebinds. The modal is closed after that.
        /// </summary>
        private void ClickFilter()
        {
            foreach (var column in Columns.Where(x => x.Property.Length > 0))
            {
                ColumnService.SetFilter(column);
            }
            BindGrid();
            modalDialogService.Hide(floatingFilterModal);
        }
        /// <summary>
        /// Clears each column's filter word and boolean value, then runs the same rebind path as
        /// ClickFilter.
        /// </summary>
        private void ClickFilterClear()
        {
            foreach (var column in Columns.Where(x => x.Property.Length > 0))
            {
                column._FilterWord = "";
                column._FilterBoolVal = null;
            }
            ClickFilter();
        }
        private async void ClickExport()
        {
            await OnClickExport.InvokeAsync();
        }
    }
}
