/*
 * Renders a Blazor pager bar with a refresh button, a record range, a page-size select, a
 * go-to-page box and Prev/numbered/Next page buttons. A parent calls SetPage with the page size
 * and record total. That builds the full list of page numbers, resets to page 1 and calls
 * DrawPaging, which picks the page numbers shown and triggers a render. Each click handler first
 * updates pageNo, then awaits OnClickPaging so the parent can load that page, then calls
 * DrawPaging. Choosing a page size is only reported through OnChangePageSize and takes effect when
 * the parent calls SetPage again.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CalbeNex.Grid
{
    /// <summary>
    /// Writes the render tree by hand with fixed sequence numbers per position, which Blazor's
    /// diffing relies on. Elements inside loops reuse the same numbers on every pass.
    /// </summary>
    public class Pagination : ComponentBase
    {
        /// <summary>
        /// Added as a value-less attribute on every element and every markup fragment so that the
        /// component's scoped CSS matches them.
        /// </summary>
        private const string ScopeId = "b-p5q68fwb2s";

        /// <summary>
        /// Public and settable, and also written directly by the go-to-page input binding, so it
        /// can hold an out-of-range value until a handler clamps it.
        /// </summary>
        public int pageNo { get; set; }
        private int pageSize, totalRecord;
        /// <summary>
        /// Options offered in the page-size select, in display order.
        /// </summary>
        private List<int> pageSizeList = [10, 20, 25, 50, 100, 250, 500, 1000, 10000];
        /// <summary>
        /// allPagerList holds every page number 1..lastpage, so its Count is the last page number.
        /// pagerList is the subset actually rendered, where -1 marks an ellipsis slot.
        /// </summary>
        private List<int> allPagerList = new(), pagerList = new();

        [Parameter]
        public EventCallback<int> OnClickPaging { get; set; }
        [Parameter]
        public EventCallback<int> OnChangePageSize { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders nothing while there is at most one page and the size is 10 or less. Before
            // SetPage runs, pagerList is empty and pageSize is 0, so the bar stays hidden. With a
            // larger size it stays visible even with one page, so the size can still be changed.
            if (pagerList.Count <= 1 && pageSize <= 10)
            {
                return;
            }

            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "paging-container");
            builder.AddAttribute(2, ScopeId);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex justify-content-between justify-content-lg-end flex-wrap");
            builder.AddAttribute(5, ScopeId);

            // Refresh
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "py-0");
            builder.AddAttribute(8, ScopeId);
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "btn btn-outline-primary");
            builder.AddAttribute(11, "type", "button");
            // Refresh reuses ClickGoToPage, so it clamps the current page and asks the parent to
            // reload it.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickGoToPage));
            builder.AddAttribute(13, ScopeId);
            builder.AddMarkupContent(14, "<i class=\"fa-solid fa-refresh\" " + ScopeId + "></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n            ");

            // Record range
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "px-1 px-lg-3 py-2");
            builder.AddAttribute(18, ScopeId);
            // Example: pageSize 20, pageNo 3, totalRecord 45 gives firstRecord 41 and lastRecord
            // 60, which is clamped to 45 below, showing "41-45 of 45".
            int firstRecord = pageSize * (pageNo - 1) + 1;
            int lastRecord = firstRecord + pageSize - 1;
            lastRecord = lastRecord > totalRecord ? totalRecord : lastRecord;
            // With no records the wrapper div is still emitted, but it stays empty.
            if (totalRecord > 0)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, ScopeId);
                builder.AddContent(21, firstRecord);
                builder.AddContent(22, "-");
                builder.AddContent(23, lastRecord);
                builder.AddContent(24, " of ");
                // The pattern only asks for group separators; where they fall comes from the
                // current culture (1,234,567 in most cultures).
                builder.AddContent(25, totalRecord.ToString("#,##,##0"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n            ");

            // Page size
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "px-1 px-lg-3 py-0");
            builder.AddAttribute(29, ScopeId);
            builder.OpenElement(30, "select");
            builder.AddAttribute(31, "class", "form-select");
            builder.AddAttribute(32, "aria-label", "Page Size");
            // Selects the option equal to the current size.
            builder.AddAttribute(33, "value", pageSize);
            builder.AddAttribute(34, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangePageSize));
            builder.AddAttribute(35, ScopeId);
            foreach (int size in pageSizeList)
            {
                builder.OpenElement(36, "option");
                builder.AddAttribute(37, "value", size);
                builder.AddAttribute(38, "class", "py-1");
                builder.AddAttribute(39, ScopeId);
                builder.AddContent(40, size.ToString("#,##0"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n            ");
            builder.AddMarkupContent(42, "<div class=\"py-3 py-lg-0\" " + ScopeId + ">&nbsp;</div>\r\n            ");

            // Go to page
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "px-1 px-lg-3 py-0");
            builder.AddAttribute(45, ScopeId);
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "input-group");
            builder.AddAttribute(48, ScopeId);
            builder.OpenElement(49, "input");
            builder.AddAttribute(50, "type", "number");
            builder.AddAttribute(51, "class", "form-control gotopage");
            builder.AddAttribute(52, "value", BindConverter.FormatValue(pageNo, CultureInfo.InvariantCulture));
            // Typing a number only writes pageNo through the binder. Nothing is requested until Go
            // (or refresh) runs ClickGoToPage.
            builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => pageNo = value, pageNo, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(54, ScopeId);
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n                    ");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "input-group-append");
            builder.AddAttribute(58, ScopeId);
            builder.OpenElement(59, "button");
            builder.AddAttribute(60, "class", "btn btn-outline-secondary");
            builder.AddAttribute(61, "type", "button");
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickGoToPage));
            builder.AddAttribute(63, ScopeId);
            builder.AddContent(64, "Go");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n            ");

            // Pager buttons
            builder.OpenElement(66, "ul");
            builder.AddAttribute(67, "class", "pagination justify-content-end");
            builder.AddAttribute(68, ScopeId);

            builder.OpenElement(69, "li");
            // The disabled class only styles the item. Its click handler still runs, and ClickPrev
            // clamps the result to 1.
            builder.AddAttribute(70, "class", "page-item " + (pageNo == 1 ? "disabled" : ""));
            builder.AddAttribute(71, ScopeId);
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "page-link");
            builder.AddAttribute(74, "tabindex", "-1");
            builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickPrev));
            builder.AddAttribute(76, ScopeId);
            builder.AddContent(77, "Prev");
            builder.CloseElement();
            builder.CloseElement();

            // A -1 entry renders as an unclickable "..." instead of a page link.
            foreach (int item in pagerList)
            {
                builder.OpenElement(78, "li");
                builder.AddAttribute(79, "class", "page-item " + (pageNo == item ? "active" : ""));
                builder.AddAttribute(80, ScopeId);
                if (item != -1)
                {
                    builder.OpenElement(81, "div");
                    builder.AddAttribute(82, "class", "page-link");
                    // Each lambda captures its own item from the foreach, so each link requests
                    // its own page.
                    builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickPageNo(item)));
                    builder.AddAttribute(84, ScopeId);
                    builder.AddContent(85, item);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(86, "<div class=\"page-link\" " + ScopeId + "><span class=\"dot-page\" " + ScopeId + ">...</span></div>");
                }
                builder.CloseElement();
            }

            builder.OpenElement(87, "li");
            // The last page equals allPagerList.Count because the list is 1..lastpage.
            builder.AddAttribute(88, "class", "page-item  " + (pageNo == allPagerList.Count ? "disabled" : ""));
            builder.AddAttribute(89, ScopeId);
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "page-link");
            builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickNext));
            builder.AddAttribute(93, ScopeId);
            builder.AddContent(94, "Next");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// async void, so the caller does not wait. The page window is redrawn only after the
        /// parent's callback completes.
        /// </summary>
        private async void ClickPageNo(int pageno)
        {
            pageNo = pageno;
            await OnClickPaging.InvokeAsync(pageNo);
            DrawPaging(pageNo);
        }

        private async void ClickPrev()
        {
            pageNo = pageNo - 1;
            pageNo = pageNo <= 0 ? 1 : pageNo;
            await OnClickPaging.InvokeAsync(pageNo);
            DrawPaging(pageNo);
        }

        private async void ClickNext()
        {
            pageNo = pageNo + 1;
            // Clamps to the last page, so Next on the last page re-requests that same page.
            pageNo = pageNo > allPagerList.Count ? allPagerList.Count : pageNo;

            await OnClickPaging.InvokeAsync(pageNo);
            DrawPaging(pageNo);
        }

        private async void ClickGoToPage()
        {
            // Decimal division keeps the fraction so Ceiling rounds up. Example: 45 records at 20
            // per page gives 3. With zero records lastpage is 0 and the next line lifts pageNo to
            // 1.
            int lastpage = (int)Math.Ceiling(totalRecord / (decimal)pageSize);
            pageNo = pageNo < lastpage ? pageNo : lastpage;
            pageNo = pageNo <= 0 ? 1 : pageNo;

            await OnClickPaging.InvokeAsync(pageNo);
            DrawPaging(pageNo);
        }

        /// <summary>
        /// Unchanged inputs return early, keeping the current page. Any change resets to page 1 and
        /// rebuilds the page list.
        /// </summary>
        public void SetPage(int pagesize, int totalrecords)
        {
            if (pageSize == pagesize && totalRecord == totalrecords)
            {
                return;
            }
            pageSize = pagesize;
            totalRecord = totalrecords;
            pageNo = 1;

            // A non-positive size or total still yields a one-page list [1], so Prev/Next have a
            // valid bound.
            if (pagesize <= 0 || totalrecords <= 0)
            {
                allPagerList = Enumerable.Range(1, 1).ToList();
                // Show Buttons
                DrawPaging(1);
                return;
            }

            int lastpage = (int)Math.Ceiling(totalRecord / (decimal)pagesize);
            allPagerList = Enumerable.Range(1, lastpage).ToList();

            // Show Buttons
            DrawPaging(1);
        }

        /// <summary>
        /// Sets the current page and picks which numbers pagerList shows, then requests a render.
        /// </summary>
        public void DrawPaging(int pageno)
        {
            pageNo = pageno;
            int allpagerlistcount = allPagerList.Count;
            if (allpagerlistcount < 10)
            {
                // Fewer than 10 pages shows all of them. The assignment shares the same list
                // instance as allPagerList.
                pagerList = allPagerList;
                StateHasChanged();
                return;
            }

            int curpage = pageNo;

            // Indexes here rely on allPagerList[i] == i + 1. Pages 4 through count-4 fall into the
            // middle window.
            if (curpage < 4 || curpage > allpagerlistcount - 4)
            {
                if (curpage < 4)
                {
                    // Near the start, for example page 2 of 20 shows [1, 2, 3, 4, ..., 20].
                    pagerList =
                        [
                           allPagerList[0],
                           allPagerList[1],
                           allPagerList[2],
                           allPagerList[3],
                           -1,
                           allPagerList[allpagerlistcount - 1],
                    ];
                }
                else if (curpage > allpagerlistcount - 4)
                {
                    // Near the end, for example page 18 of 20 shows [1, ..., 17, 18, 19, 20].
                    pagerList =
                        [
                            allPagerList[0],
                            -1,
                            allPagerList[allpagerlistcount - 4],
                            allPagerList[allpagerlistcount - 3],
                            allPagerList[allpagerlistcount - 2],
                            allPagerList[allpagerlistcount - 1],
                    ];
                }
            }
            else
            {
                // Middle window of the previous, current and next page, for example page 10 of 20
                // shows [1, ..., 9, 10, 11, ..., 20].
                pagerList =
                        [
                            allPagerList[0],
                            -1,
                            allPagerList[curpage - 2],
                            allPagerList[curpage - 1],
                            allPagerList[curpage],
                            -1,
                            allPagerList[allpagerlistcount - 1],
                    ];
            }

            StateHasChanged();
        }

        /// <summary>
        /// Reads the selected option's value as an int and hands it to the parent. pageSize itself
        /// is left unchanged here.
        /// </summary>
        private async void ChangePageSize(ChangeEventArgs e)
        {
            string v = e.Value.ToString();
            await OnChangePageSize.InvokeAsync(int.Parse(v));
            StateHasChanged();
        }
    }
}
