/*
 * A Blazor form input that binds a value of type TItem to a list of parent groups, each holding
 * child options. The DataSource setter normalizes that list and can add "All" and "None" entries.
 * ClickItem converts a chosen child's value to TItem and assigns CurrentValue, through which
 * InputBase updates the bound model. FormatValueAsString searches the same list to turn the value
 * back into display text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using CalbeNex.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Metadata.Ecma335;
using System.Threading.Tasks;

namespace CalbeNex.Controls
{
    public partial class ZennemexDropDownWithParent<TItem> : InputBase<TItem>
    {
        [Parameter] public string Id { get; set; }
        [Parameter]
        [EditorRequired]
        public List<ValueTextParent> DataSource
        {
            get => datasource;
            set
            {
                // A null list becomes empty so later Find calls need no null checks. A non-null
                // list is changed in place, and the index checks stop a repeated set from adding
                // the same entries twice.
                datasource = value ?? new List<ValueTextParent>();
                if (ShowAllOption && datasource.FindIndex(x => x.Value == -1) < 0)
                    datasource.Insert(0, new ValueTextParent { Value = (-1), Text = "- All -" });
                // This runs after the "All" insert and also inserts at index 0, so with both
                // options on the order is None, All, then the supplied groups.
                if (ShowNoneOption)
                {
                    var nullvalue = default(TItem);
                    if (datasource.FindIndex(x => x.Value == nullvalue) < 0)
                        datasource.Insert(0, new ValueTextParent { Value = nullvalue, Text = "", Children = new List<ValueText> { new ValueText { Value = nullvalue, Text = "- None - " } } });

                }
            }
        }

        [Parameter]
        public ValueText? SelectedItem { get; set; }


        [Parameter]
        [EditorRequired]
        public Expression<Func<TItem>> ValidationFor { get; set; } = default!;

        [Parameter]
        public bool HideErrorSpace { get; set; } = false;
        [Parameter]
        public bool IsDisabled { get; set; } = false;
        [Parameter]
        public bool HideLabel { get; set; } = false;
        [Parameter]
        public bool ShowAllOption { get; set; } = false;
        [Parameter]
        public bool ShowNoneOption { get; set; } = false;

        [Parameter]
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// A non-empty Label wins. Otherwise the Display attribute name on the bound model property
        /// is used, or an empty string if that property or attribute is absent.
        /// </summary>
        private string LabelCaption => Label is not null && Label.Length > 0 ? Label : FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName)?.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>(true)?.Name ?? "";

        private IEnumerable<ValueTextParent> FilteredDataSource => DataSource;

        /// <summary>
        /// Turns InputBase's "invalid" class into the "is-invalid" class used for styling.
        /// </summary>
        private string ValidationCssClass => CssClass.Split(' ').Contains("invalid") ? "is-invalid" : "";
        private string HasTextCssClass => (CurrentValueAsString ?? "").Length > 0 ? "hastext" : "";

        private List<ValueTextParent> datasource = new();

        [Parameter]
        public string DropDownMenuStyles { get; set; } = "";


        string SearchText = "";

        protected override Task OnInitializedAsync()
        {
            if (string.IsNullOrEmpty(Id))
                Id = ZennemexNetShared.Services.GuidHelper.RandomNoHexString();
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Always returns true with an empty message, so a failed conversion yields default rather
        /// than a validation error. With TItem int?, "12" becomes 12 and "abc" becomes null.
        /// </summary>
        protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out TItem? result, [NotNullWhen(false)] out string? validationErrorMessage)
        {
            try
            {
                if (value == null)
                    result = default!;
                else
                {
                    var type = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
                    result = (TItem)Convert.ChangeType(value, type);
                }
            }
            catch (Exception)
            {
                result = default;
            }
            validationErrorMessage = "";
            return true;
        }

        protected void ClickItem(ValueTextParent item, ValueText inneritem)
        {
            // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used
            // instead.
            var type = Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem);
            if (inneritem.Value is not null)
                CurrentValue = (TItem)Convert.ChangeType(inneritem.Value, type);
            else
                CurrentValue = (TItem)inneritem.Value!;
        }

        protected override string? FormatValueAsString(TItem? value)
        {
            // A value of 5 held by child "Red" under parent "Colors" gives "Colors - Red". An
            // empty parent text gives only the child text, and an unmatched value gives "".
            var parent = DataSource.Find(x => x.Children.Find(y => y.Value == value) is not null)?.Text ?? "";
            parent = parent.Length > 0 ? parent + " - " : parent;
            return parent + DataSource.SelectMany(x => x.Children).FirstOrDefault(x => x.Value == value)?.Text;
        }


    }
}
