/*
 * Renders a Blazor form input that shows each DataSource entry as a clickable tile and binds the
 * checked entries to a List<TItem> value inside an EditForm. Each ValueText's Checked flag mirrors
 * whether its Value is in CurrentValue: the DataSource setter and OnInitializedAsync derive the
 * flags from the bound list, and ClickItem keeps list and flags in step when a tile is toggled. An
 * optional All tile (selectAllItem) is recomputed by setAllSelectedItem after each change. A
 * ValidationMessage for ValidationFor sits below the tiles, and the label comes from Label or the
 * bound property's Display attribute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CalbeNex.Models;
using ZennemexNetShared.Services;

namespace CalbeNex.Controls
{
    public class ZennemexCheckBoxList<TItem> : InputBase<List<TItem>>
    {
        [Parameter] 
        public string Id {get;set;}

        [Parameter] 
        public string Label {get;set;}=string.Empty;

        [Parameter] 
        [EditorRequired]
        public List<ValueText> DataSource {
            get{
                return datasource;
            }
            // Runs on every parameter set. A null list becomes empty. The list is stored by
            // reference, so the Checked flags are written onto the caller's ValueText objects.
            // They are only re-synced here once CurrentValue exists.
            set
            {
                datasource = value ?? new List<ValueText>();

                if(CurrentValue is not null)
                    datasource.ForEach(x=> x.Checked = CurrentValue.IndexOf(x.Value)>=0);
            }
        } 


        /// <summary>
        /// Backing store for DataSource; ClickItem, OnInitializedAsync and setAllSelectedItem read
        /// and write it directly.
        /// </summary>
        public List<ValueText> datasource = new();

        [Parameter] 
        public string ControlContainerCssClass {get;set;}="";

        [Parameter] 
        public string CheckedItemCss {get;set;}="";
        private string SearchText="";

        [Parameter]
        [EditorRequired]
        public Expression<Func<List<TItem>>>? ValidationFor { get; set; }

        [Parameter]
        public bool HideErrorSpace { get; set; }
        [Parameter]
        public bool HideLabel { get; set; }
        [Parameter]
        public bool ShowAllOption { get; set; }

        /// <summary>
        /// An explicit non-empty Label wins; otherwise the Display attribute Name of the bound
        /// property is found by reflection, giving "" when the property or attribute is missing.
        /// </summary>
        private string LabelCaption {get 
        { 
            if(Label != null && Label.Length > 0)
                return Label;

            var property = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName);
            var atr = property?.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>(true);
            
            if (atr == null) return "";

            return atr.Name ?? "";
        }}

        /// <summary>
        /// Case-insensitive substring match on Text via ToUpper; a blank or whitespace-only search
        /// returns DataSource itself, not a copy.
        /// </summary>
        private List<ValueText> FilteredDataSource => SearchText.Trim().Length > 0 ? DataSource.Where(x => (x.Text ?? "").ToUpper().IndexOf(SearchText.ToUpper()) >= 0).ToList() : DataSource;

        /// <summary>
        /// InputBase.CssClass holds "invalid" as a whole token when the field has validation errors
        /// (e.g. "modified invalid"), which is mapped to the "is-invalid" class.
        /// </summary>
        private string ValidationCssClass => CssClass.Split(' ').Contains("invalid") ? "is-invalid" : string.Empty;

        /// <summary>
        /// "hastext" marks that at least one value is selected.
        /// </summary>
        private string HasTextCssClass => CurrentValue is not null && CurrentValue.Count > 0? "hastext": string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-control-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pos-rel control");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "readonly");
            builder.AddMultipleAttributes(6, AdditionalAttributes);
            builder.AddAttribute(7, "class", "form-control input-control  " + HasTextCssClass + " " + ValidationCssClass);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "snkcheckboxlistcontainer " + ControlContainerCssClass);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "d-flex flex-wrap");

            if (ShowAllOption)
            {
                // Regions give RenderItem's own sequence numbers, which restart at 0, a separate
                // scope so they don't clash with the ones used here.
                builder.OpenRegion(12);
                RenderItem(builder, selectAllItem, "fa fa-check-double mx-2 mt-1");
                builder.CloseRegion();
            }

            foreach (var item in DataSource)
            {
                // Each item gets its own region, so its sequence numbers stay consistent across
                // renders.
                builder.OpenRegion(13);
                RenderItem(builder, item, "fa fa-check mx-2 mt-1");
                builder.CloseRegion();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The label is only emitted when a caption resolves to non-blank text and HideLabel is
            // off.
            if (!string.IsNullOrWhiteSpace(LabelCaption) && !HideLabel)
            {
                builder.OpenElement(14, "label");
                builder.AddAttribute(15, "class", "form-control-label");
                builder.AddAttribute(16, "for", Id);
                builder.AddContent(17, LabelCaption);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "pos-rel");
            builder.OpenElement(20, "div");
            // When error space is kept, the message is absolutely positioned and the spacer below
            // (py-3) reserves room for it, so layout doesn't jump when errors appear.
            builder.AddAttribute(21, "class", "invalid-feedback " + (!HideErrorSpace ? "pos-abs" : ""));
            builder.OpenComponent<ValidationMessage<List<TItem>>>(22);
            builder.AddAttribute(23, "For", ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", !HideErrorSpace ? "py-3" : "py-1");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderItem(RenderTreeBuilder builder, ValueText item, string iconCss)
        {
            // A null Checked, as set in OnInitializedAsync, renders as unchecked.
            var isChecked = item.Checked.GetValueOrDefault();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "py-3 border rounded-3 cursor-pointer " + (isChecked ? "shadow checkeditem " + CheckedItemCss : ""));
            // The lambda captures this item, so a click toggles exactly the tile clicked,
            // including the All tile.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ClickItem(item); }));

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex");

            builder.OpenElement(7, "i");
            // Unchecked items keep the same icon, dimmed with text-black-25.
            builder.AddAttribute(8, "class", isChecked ? iconCss : iconCss + " text-black-25");
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", " " + (isChecked ? "b-600" : ""));
            builder.AddContent(11, (MarkupString)item.Text);
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "px-2");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override Task OnInitializedAsync()
        {

            if (string.IsNullOrEmpty(Id))
            {
                Id = GuidHelper.RandomNoHexString();
            }


            // Clears stale flags first. If CurrentValue is null every flag stays null, which
            // RenderItem and setAllSelectedItem treat as unchecked.
            datasource.ForEach(x=> x.Checked = null);

            if(CurrentValue is not null)
                datasource.ForEach(x=> x.Checked = CurrentValue.IndexOf(x.Value)>=0);
            
            setAllSelectedItem();

            return base.OnInitializedAsync();
        }

        /// <summary>
        /// A synthetic entry kept outside datasource; ClickItem recognises it by reference, not by
        /// its Value.
        /// </summary>
        private ValueText selectAllItem = new ValueText(){Value="-1",Text="- All -",Checked=false};

        protected override bool TryParseValueFromString(string value, [MaybeNullWhen(false)] out List<TItem> result, [NotNullWhen(false)] out string validationErrorMessage)
        {          
            result = new List<TItem>();
            validationErrorMessage = "";
            return true;
        }
        

        /// <summary>
        /// Joins each item's ToString with commas; null yields "".
        /// </summary>
        protected override string FormatValueAsString(List<TItem>? value)
        {
            return string.Join(",",value ?? new List<TItem>());
        }

        protected void ClickItem(ValueText item)
        {
            // A null Checked counts as false, so the first click checks the item.
            item.Checked = !item.Checked.GetValueOrDefault();
            // Assigning through CurrentValue creates the list once; later changes mutate it in
            // place, bypassing the setter's change notification, hence the explicit calls at the
            // end.
            if (CurrentValue == null) CurrentValue = new();
            if (item == selectAllItem)
            {
                // The list is rebuilt in datasource order, so no duplicates remain. With A, B, C
                // where only A is checked, clicking All clears the list and adds A, B, C;
                // unchecking All leaves it empty.
                CurrentValue.Clear();
                datasource.ForEach(x => { x.Checked = item.Checked; if (item.Checked == true) CurrentValue.Add(x.Value); });
            }
            else if (item.Checked == true)
            {
                CurrentValue.Add(item.Value);
            }
            else
            {
                CurrentValue.Remove(item.Value);
            }
            setAllSelectedItem();
            // Both calls are needed because the in-place edits above never go through the
            // CurrentValue setter.
            ValueChanged.InvokeAsync(Value);
            EditContext.NotifyFieldChanged(FieldIdentifier);
        }

        /// <summary>
        /// Builds a chip showing text with a close icon whose click runs action.
        /// </summary>
        private RenderFragment SelectedItems(string text,Action action)
        {
            return builder =>
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "d-flex border rounded p-2 m-1");

                builder.OpenElement(2, "div");
                builder.AddContent(3, text);
                builder.CloseElement();

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "ps-2");
                builder.OpenElement(6, "i");
                builder.AddAttribute(7, "class", "fa fa-times cursor-pointer multiselectremove");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            };
        }

        /// <summary>
        /// Removal is a toggle, so this only unchecks an item that is currently checked.
        /// </summary>
        private void RemoveItem(ValueText item)
        {
            ClickItem(item);
        }
        private void setAllSelectedItem()
        {
            // Find returns the first entry whose Checked is false or null; when none exists,
            // including for an empty datasource, All is shown checked.
            selectAllItem.Checked = datasource.Find(x=> x.Checked != true) == null;
            StateHasChanged();
        }
    }
}
