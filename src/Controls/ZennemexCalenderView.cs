using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CalbeNex.Controls
{
    /// <summary>
    /// Represents a month calendar with navigation between months and optional content per day.
    /// </summary>
    [Route("/calendar")]
    public class ZennemexCalenderView : ComponentBase
    {
        #region Parameters

        /// <summary>
        /// Event callback invoked when a day cell is clicked.
        /// </summary>
        [Parameter] public EventCallback<DateTime> OnDayClick { get; set; }

        /// <summary>
        /// Event callback invoked when the displayed month changes.
        /// </summary>
        [Parameter] public EventCallback<DateTime> OnMonthChange { get; set; }

        /// <summary>
        /// Gets or sets additional CSS classes for the day cells.
        /// </summary>
        [Parameter] public string DayCellCss { get; set; } = "";

        /// <summary>
        /// Gets or sets the CSS classes for the day number.
        /// </summary>
        [Parameter] public string DayNumberCss { get; set; } = "";

        /// <summary>
        /// Gets or sets the content rendered inside a day cell, keyed by date.
        /// </summary>
        [Parameter] public Dictionary<DateTime, RenderFragment> DayInput { get; set; } = new Dictionary<DateTime, RenderFragment>();
        #endregion

        #region Declarations

        /// <summary>
        /// The date whose month is displayed.
        /// </summary>
        private DateTime currentDate = DateTime.Now;
        #endregion

        #region Render

        /// <summary>
        /// Renders the month header, the navigation buttons and the weeks of the month.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-between");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "fs-140 b-600 px-3");
            // Invariant culture keeps the month name in English whatever the browser culture,
            // matching the fixed English weekday headers.
            builder.AddContent(8, currentDate.ToString("MMMM yyyy", CultureInfo.InvariantCulture));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n    <div></div>\r\n    ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "text-end");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "btn-group mb-3");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "btn btn-outline-primary");
            // Creating the callback with this as receiver makes the component re-render after the
            // month changes.
            builder.AddAttribute<MouseEventArgs>(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousMonth));
            builder.AddMarkupContent(17, "<div class=\"px-3\"><i class=\"fa-solid fa-angle-left me-2\"></i>Prev</div>");
            builder.CloseElement();
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "btn btn-outline-primary");
            builder.AddAttribute<MouseEventArgs>(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextMonth));
            builder.AddMarkupContent(21, "<div class=\"px-3\">Next<i class=\"fa-solid fa-angle-right ms-2\"></i></div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "container");
            builder.AddMarkupContent(24,
                "<div class=\"row header-row shadow-sm flex-nowrap\">" +
                "<div class=\"col text-center border text-app fs-110\">Sun</div>" +
                "<div class=\"col text-center border text-app fs-110\">Mon</div>" +
                "<div class=\"col text-center border text-app fs-110\">Tue</div>" +
                "<div class=\"col text-center border text-app fs-110\">Wed</div>" +
                "<div class=\"col text-center border text-app fs-110\">Thu</div>" +
                "<div class=\"col text-center border text-app fs-110\">Fri</div>" +
                "<div class=\"col text-center border text-app fs-110\">Sat</div>" +
                "</div>");

            // Every week row reuses the same sequence numbers because the loop body is the same
            // render region on each pass.
            foreach (IEnumerable<DateTime> week in GetWeeksInMonth(currentDate.Year, currentDate.Month))
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "row week-row flex-nowrap");
                foreach (DateTime day in week)
                {
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "col text-center border b text-secondary " + DayCellCss);
                    // Each cell captures its own day; padding cells get no handler, so clicking one
                    // reports nothing.
                    if (day != DateTime.MinValue)
                    {
                        builder.AddAttribute<MouseEventArgs>(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickDay(day)));
                    }
                    // DateTime.MinValue marks a padding cell before the first or after the last
                    // day, so it shows no number and no content.
                    if (day != DateTime.MinValue)
                    {
                        builder.OpenElement(30, "div");
                        builder.AddAttribute(31, "class", DayNumberCss);
                        builder.AddContent(32, day.Day);
                        builder.CloseElement();
                        // Lookup uses the exact DateTime, so keys must be at midnight with no time
                        // part to match the generated dates.
                        if (DayInput.ContainsKey(day))
                        {
                            builder.AddContent(33, DayInput[day]);
                        }
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        #endregion

        #region Events

        /// <summary>
        /// Notifies the displayed month after the first render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The first month is reported only after the first render so the parent can load
                // data for the initial view.
                await OnMonthChange.InvokeAsync(currentDate);
            }
        }

        /// <summary>
        /// Moves to the previous month.
        /// </summary>
        private void PreviousMonth()
        {
            // AddMonths clamps to the last valid day, e.g. 31 March minus one month gives 29
            // February in a leap year; currentDate keeps its time of day, which is never shown.
            currentDate = currentDate.AddMonths(-1);
            // The callback task is not awaited, so the re-render can happen before the parent
            // finishes handling the change.
            OnMonthChange.InvokeAsync(currentDate);
        }

        /// <summary>
        /// Moves to the next month.
        /// </summary>
        private void NextMonth()
        {
            currentDate = currentDate.AddMonths(1);
            OnMonthChange.InvokeAsync(currentDate);
        }

        /// <summary>
        /// Raises the day click callback.
        /// </summary>
        /// <param name="dt">The clicked date.</param>
        private async void ClickDay(DateTime dt)
        {
            // async void means an exception from the callback is not returned to the caller.
            await OnDayClick.InvokeAsync(dt);
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Splits the month into weeks starting on Sunday, padding empty cells with <see cref="DateTime.MinValue"/>.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="month">The month.</param>
        /// <returns>The weeks of the month, seven days each.</returns>
        private IEnumerable<IEnumerable<DateTime>> GetWeeksInMonth(int year, int month)
        {
            List<List<DateTime>> weeks = new List<List<DateTime>>();
            DateTime firstDay = new DateTime(year, month, 1);
            List<DateTime> week = new List<DateTime>();

            // DayOfWeek counts from Sunday as 0, so a month starting on Wednesday gets three
            // padding cells first.
            for (int i = 0; i < (int)firstDay.DayOfWeek; i++)
            {
                week.Add(DateTime.MinValue);
            }

            // The loop ends when AddDays crosses into the next month, so month lengths and leap
            // years need no table.
            for (DateTime date = firstDay; date.Month == month; date = date.AddDays(1))
            {
                week.Add(date);
                if (date.DayOfWeek == DayOfWeek.Saturday)
                {
                    weeks.Add(week);
                    week = new List<DateTime>();
                }
            }

            // A month ending on Saturday leaves this list empty and adds no extra row; otherwise
            // the last week is padded to seven cells, e.g. ending on Tuesday adds four.
            if (week.Count > 0)
            {
                while (week.Count < 7)
                {
                    week.Add(DateTime.MinValue);
                }
                weeks.Add(week);
            }
            return weeks;
        }
        #endregion
    }
}
