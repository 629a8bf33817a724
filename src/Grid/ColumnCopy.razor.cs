/*
 * Renders one grid header cell with a clickable title that cycles the sort order, a sort-direction
 * arrow and a dropdown filter editor, and writes the chosen sort and filter into the cascading
 * grid. The grid's SortColumn, SortBy and FilterList are shared by every header cell; this
 * component reads and changes them, then calls BindGrid so the grid reloads. For a local-source
 * grid a filter is stored as the raw word keyed by Property. Otherwise ClickFilter builds a SQL
 * condition from the word and the column's data type and stores it under this instance's random
 * columnId. actualPropertyName turns a property of a non-table column into a JSON extraction
 * expression so that sorting and filtering can reach inside it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using ZennemexNetShared.Services;
using ZennemexNetShared.Enumerators;
using CalbeNex.StaticValueServices;

namespace CalbeNex.Grid
{
    public class ColumnCopy : ComponentBase, IDisposable
    {
        /// <summary>
        /// Every state check, sort and filter dereferences Grid with the null-forgiving operator,
        /// so rendering this component outside a cascading ZennemexGrid throws on first render.
        /// </summary>
        [CascadingParameter] ZennemexGrid? Grid { get; set; }

        [Parameter] public RenderFragment? HeaderTemplate { get; set; }
        [Parameter] public RenderFragment<object>? Template { get; set; }
        [Parameter] public ColumnInfo? PropertyInfo { get; set; }
        [Parameter] public Func<object, string, string>? CustomDataFn { get; set; }
        public string Id { get; set; } = GuidHelper.RandomNoHexString();
        [Parameter] public string Property { get; set; } = "";
        [Parameter] public string Title { get; set; } = "";
        [Parameter] public bool Filterable { get; set; } = true;
        [Parameter] public bool Sortable { get; set; } = true;
        [Parameter] public ColumnAlignment Alignment { get; set; } = ColumnAlignment.Left;
        [Parameter] public string CssClass { get; set; } = "";
        [Parameter] public string FormatMask { get; set; } = "";
        [Parameter] public string HeaderCssClass { get; set; } = "py-3 align-middle";
        [Parameter] public bool IsVisible { get; set; } = true;

        public int OrderNo { get; set; } = 0;

        /// <summary>
        /// Text typed into the filter box; for Bool columns ClickFilter overwrites it from boolval
        /// before using it.
        /// </summary>
        string filterWord = "";
        /// <summary>
        /// Radio state for Bool columns: null means no choice, 1 means the True radio and 0 means
        /// the False radio.
        /// </summary>
        int? boolval = null;
        /// <summary>
        /// Random per instance, so two columns with the same Property keep separate server-side
        /// filter entries, and the radio group names and ids of two Bool columns never collide.
        /// </summary>
        string columnId = GuidHelper.RandomNoHexString();

        /// <summary>
        /// Accepts either form because clickSort stores actualPropertyName, which differs from
        /// Property for JSON columns, while the grid's SortColumn may hold either.
        /// </summary>
        bool isSortColumn => actualPropertyName == this.Grid!.SortColumn || Property == this.Grid!.SortColumn;
        /// <summary>
        /// Checks both keys because local filters are keyed by Property and server filters by
        /// columnId.
        /// </summary>
        bool isFilterColumn => this.Grid!.FilterList.ContainsKey(columnId) || this.Grid!.FilterList.ContainsKey(Property);
        string alignmentCssClass => Alignment switch { ColumnAlignment.Right or ColumnAlignment.Center => "text-center", _ => "" };
        /// <summary>
        /// Maps the column's data type to an HTML input type; Bool columns get radios instead, and
        /// any other type or a null PropertyInfo falls back to "text".
        /// </summary>
        string inputType
        {
            get
            {
                string s = "text";
                switch (PropertyInfo?.ColumnDataType)
                {
                    case ColumnDataType.Decimal: s = "number"; break;
                    case ColumnDataType.SmallDateTime: s = "datetime-local"; break;
                    case ColumnDataType.Date: s = "date"; break;
                    case ColumnDataType.Time:
                    case ColumnDataType.SmallTime: s = "time"; break;
                    default: break;
                }
                return s;
            }
        }

        /// <summary>
        /// Example: with Property "city", a ColumnType value named X that is neither TableField nor
        /// Unknown, and a non-Bool data type, this gives "X -&gt;&gt; '$.city'"; a Bool column gets
        /// "-&gt;" instead. A null PropertyInfo, TableField or Unknown returns Property unchanged.
        /// </summary>
        string actualPropertyName
        {
            get
            {
                string s = "";
                if (PropertyInfo != null && PropertyInfo.ColumnType != ColumnType.TableField && PropertyInfo.ColumnType != ColumnType.Unknown)
                {
                    s = PropertyInfo.ColumnDataType == ColumnDataType.Bool ? PropertyInfo.ColumnType + " -> '$." + Property + "'" : PropertyInfo.ColumnType + " ->> '$." + Property + "'";
                }
                return s.Length > 0 ? s : Property;
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match elements across renders.
        /// The layout is th, then a flex row holding the title, the optional sort arrow and the
        /// optional filter dropdown.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "th");
            // The pointer cursor appears only when a click on the header can actually sort.
            builder.AddAttribute(1, "class", (Sortable && Property.Length > 0 ? "cursor-pointer" : "") + " " + HeaderCssClass);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex justify-content-between " + (isSortColumn ? "b" : ""));

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex-grow-1");
            // The title area is always rendered, so the click repeats the same check that decides
            // whether the arrow cell exists.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                if (Sortable && Property.Length > 0)
                {
                    clickSort();
                }
            }));
            if (HeaderTemplate != null)
            {
                // A HeaderTemplate replaces both the title text and its alignment wrapper.
                builder.AddContent(7, HeaderTemplate);
            }
            else
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", alignmentCssClass);
                // Falls back to Property when Title is empty.
                builder.AddContent(10, Title.Length > 0 ? Title : Property);
                builder.CloseElement();
            }
            builder.CloseElement();

            if (Sortable && Property.Length > 0)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "pe-2 d-flex align-items-center no-export");
                // The arrow cell and the title area are siblings, so a click on either calls
                // clickSort once.
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, clickSort));
                // An arrow is drawn only for SortBy "A" or "D"; after the cycle reaches "", the
                // cell stays empty though this column is still SortColumn.
                if (isSortColumn)
                {
                    if (this.Grid!.SortBy == "A")
                    {
                        builder.AddMarkupContent(14, "<i class=\"fa-solid fa-arrow-up fs-140 text-danger mx-2\"></i>");
                    }
                    else if (this.Grid!.SortBy == "D")
                    {
                        builder.AddMarkupContent(15, "<i class=\"fa-solid fa-arrow-down fs-140 text-danger mx-2\"></i>");
                    }
                }
                builder.CloseElement();
            }

            if (Filterable && Property.Length > 0)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "d-flex align-items-center no-export");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "filter-container " + (isFilterColumn ? "has-filter" : ""));
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "dropdown multiselect-dropdown");
                builder.AddMarkupContent(22, "<div class=\"dropdown-toggle filter-icon\" type=\"button\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\"><i class=\"fa-solid fa-filter mx-2\"></i></div>");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "dropdown-menu shadow px-2 py-4 keepopen");

                // Selecting a radio only sets boolval; nothing reaches the grid until Filter is
                // pressed.
                if (PropertyInfo?.ColumnDataType == ColumnDataType.Bool)
                {
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "d-flex justify-content-center mt-2 my-4");

                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "form-check form-check-inline mx-2");
                    builder.OpenElement(29, "input");
                    builder.AddAttribute(30, "class", "form-check-input");
                    builder.AddAttribute(31, "type", "radio");
                    // Both radios share the name "rd_" + columnId so the browser lets only one of
                    // them be checked.
                    builder.AddAttribute(32, "name", "rd_" + columnId);
                    builder.AddAttribute(33, "id", "rd1__" + columnId);
                    builder.AddAttribute(34, "checked", boolval == 1);
                    builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { boolval = 1; }));
                    builder.CloseElement();
                    builder.AddMarkupContent(36, "<label class=\"form-check-label\" for=\"rd1__" + columnId + "\">True</label>");
                    builder.CloseElement();

                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "form-check form-check-inline mx-2");
                    builder.OpenElement(39, "input");
                    builder.AddAttribute(40, "class", "form-check-input");
                    builder.AddAttribute(41, "type", "radio");
                    builder.AddAttribute(42, "name", "rd_" + columnId);
                    builder.AddAttribute(43, "id", "rd2__" + columnId);
                    builder.AddAttribute(44, "checked", boolval == 0);
                    builder.AddAttribute(45, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { boolval = 0; }));
                    builder.CloseElement();
                    builder.AddMarkupContent(46, "<label class=\"form-check-label\" for=\"rd2__" + columnId + "\">False</label>");
                    builder.CloseElement();

                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "class", "p-2 d-flex");
                    builder.OpenElement(49, "input");
                    builder.AddAttribute(50, "type", inputType);
                    builder.AddAttribute(51, "class", "form-control");
                    // Keyup fires on every key; pressEnter applies the filter only for Enter.
                    builder.AddAttribute(52, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, pressEnter));
                    builder.AddAttribute(53, "placeholder", "search here...");
                    // The value, onchange binder and SetUpdatesAttributeName calls together are
                    // the hand-written form of a two-way bind on filterWord; a null value becomes
                    // "".
                    builder.AddAttribute(54, "value", BindConverter.FormatValue(filterWord));
                    builder.AddAttribute(55, "onchange", EventCallback.Factory.CreateBinder(this, value => filterWord = value ?? "", filterWord));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The Filter button applies the current word or radio choice; Clear empties both
                // and reapplies, which removes this column's filter.
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "text-center pt-2");
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "btn btn-light b-600 me-2");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickFilter));
                builder.AddContent(61, "Filter");
                builder.CloseElement();
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "btn btn-light");
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, clickFilterClear));
                builder.AddContent(65, "Clear");
                builder.CloseElement();
                builder.CloseElement();

                // These four closes end the dropdown menu, the dropdown, the filter container and
                // the outer filter div, in that order.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the flex row and the th opened at the start.
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized() { }
        public void Dispose() { }

        /// <summary>
        /// Compares physical key codes, so both the main Enter key and the numpad Enter apply the
        /// filter.
        /// </summary>
        void pressEnter(KeyboardEventArgs e)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                ClickFilter();
            }
        }

        /// <summary>
        /// Stores or removes this column's entry in the grid's FilterList and then rebinds the grid
        /// on both the local and the server path.
        /// </summary>
        void ClickFilter()
        {
            // Example: boolval null gives "", which clears the filter; 0 gives "false"; 1 gives
            // "true".
            if (PropertyInfo?.ColumnDataType == ColumnDataType.Bool) { filterWord = boolval == null ? "" : boolval == 0 ? "false" : "true"; }
            // The local path keeps the raw word under Property; a blank or whitespace-only word
            // removes the entry.
            if (this.Grid!.IsLocalSource)
            {
                if (filterWord.Trim().Length <= 0)
                {
                    if (this.Grid.FilterList.ContainsKey(Property))
                    {
                        this.Grid.FilterList.Remove(Property);
                    }
                }
                else if (this.Grid.FilterList.ContainsKey(Property))
                {
                    this.Grid.FilterList[Property] = filterWord;
                }
                else
                {
                    this.Grid.FilterList.Add(Property, filterWord);
                }
            }
            else
            {
                // s stays empty when the word is blank or does not parse for the column's type,
                // and an empty s removes this column's entry below.
                string s = "";
                if (filterWord.Trim().Length > 0)
                {
                    switch (PropertyInfo?.ColumnDataType)
                    {
                        case ColumnDataType.Bool:
                            if (bool.TryParse(filterWord.Trim(), out bool bv))
                            {
                                // Plain table fields are compared with 1 or 0, JSON-extracted
                                // values with true or false; e.g. "true" on a TableField column
                                // named active gives "active = 1".
                                if (PropertyInfo.ColumnType == ColumnType.TableField) {s = actualPropertyName + " = " + (bv ? "1" : "0");} else {s = actualPropertyName + " = " + (bv ? "true" : "false");}
                            }
                            break;

                        case ColumnDataType.Decimal:
                            // The parse only validates; the trimmed text as typed is what goes
                            // into the condition, e.g. "12.5" on price gives "price = 12.5".
                            if (decimal.TryParse(filterWord.Trim(), out decimal _dec))
                            {
                                s = actualPropertyName + " = " + filterWord.Trim();
                            }

                            break;

                        case ColumnDataType.SmallDateTime:
                            // The parsed value is reformatted to yyyy-MM-dd HH:mm:ss, so the
                            // condition does not depend on how the input wrote it.
                            if (DateTime.TryParse(filterWord.Trim(), out DateTime ldt))
                            {
                                s = actualPropertyName + " = '" + ldt.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                            }

                            break;

                        case ColumnDataType.Date:
                            if (DateTime.TryParse(filterWord.Trim(), out DateTime dt))
                            {
                                // DATE() on the column compares only the day part, ignoring any
                                // time of day stored in it.
                                s = "DATE(" + actualPropertyName + ") = '" + dt.ToString("yyyy-MM-dd") + "'";
                            }

                            break;

                        case ColumnDataType.Time:
                            if (DateTime.TryParse(filterWord.Trim(), out DateTime tt))
                            {
                                // Example: input "14:30" on column t gives "time(t) = '14:30:00'".
                                s = "time(" + actualPropertyName + ") = '" + tt.ToString("HH:mm:ss") + "'";
                            }

                            break;

                        case ColumnDataType.SmallTime:
                            if (DateTime.TryParse(filterWord.Trim(), out DateTime stt))
                            {
                                // Unlike Time, SmallTime compares the column value itself without
                                // wrapping it in time().
                                s = "(" + actualPropertyName + ") = '" + stt.ToString("HH:mm:ss") + "'";
                            }

                            break;

                        default:
                            // Example: "O'Neil" becomes "o''neil", giving "name like '%o''neil%'".
                            // On MySQL, backslashes are doubled as well, since MySQL string
                            // literals treat a backslash as an escape.
                            string likeWord = filterWord.ToLower().Trim();
                            if (ZennemexDatabaseEngine.DataBaseType == ZennemexNetShared.Services.enumDataBaseType.MySql) { likeWord = likeWord.Replace("\\", "\\\\"); }
                            likeWord = likeWord.Replace("'", "''");
                            if (PropertyInfo?.ColumnType != ColumnType.TableField && ZennemexDatabaseEngine.DataBaseType == ZennemexNetShared.Services.enumDataBaseType.MySql)
                            {
                                // JSON-extracted values on MySQL get an accent- and
                                // case-insensitive collation added for the comparison.
                                s = actualPropertyName + " like '%" + likeWord + "%' COLLATE utf8mb4_0900_ai_ci";
                            }
                            else
                            {
                                s = actualPropertyName + " like '%" + likeWord + "%'";
                            }
                            break;
                    }
                }
                // A failed parse also lands here with an empty s, so an unparseable entry removes
                // this column's previous filter instead of keeping it.
                if (s.Trim().Length > 0)
                {
                    if (this.Grid!.FilterList.ContainsKey(columnId))
                    {
                        this.Grid.FilterList[columnId] = s;
                    }
                    else
                    {
                        this.Grid.FilterList.Add(columnId, s);
                    }
                }
                else
                {
                    if (this.Grid!.FilterList.ContainsKey(columnId))
                    {
                        this.Grid.FilterList.Remove(columnId);
                    }
                }
            }
            // Rebinds even when the FilterList did not change.
            this.Grid!.BindGrid();
        }

        /// <summary>
        /// Resets both the text and the radio choice, then reuses ClickFilter, which removes this
        /// column's entry and rebinds.
        /// </summary>
        void clickFilterClear()
        {
            filterWord = "";
            boolval = null;
            ClickFilter();
        }

        /// <summary>
        /// Clicking the same column cycles SortBy from "A" to "D" to "" and back to "A"; clicking a
        /// different column starts at "A". Any other SortBy value on the same column is left as it
        /// is. The previous column is captured before SortColumn is overwritten, because the
        /// comparison needs the old value.
        /// </summary>
        void clickSort()
        {
            string prevColumnName = this.Grid!.SortColumn;
            this.Grid!.SortColumn = actualPropertyName;
            if (prevColumnName == this.Grid!.SortColumn)
            {
                switch (this.Grid.SortBy)
                {
                    case "A": this.Grid.SortBy = "D"; break;
                    case "D": this.Grid.SortBy = ""; break;
                    case "": this.Grid.SortBy = "A"; break;
                    default: break;
                }
            }
            else
            {
                this.Grid.SortBy = "A";
            }
            this.Grid!.BindGrid();
        }
    }
}
