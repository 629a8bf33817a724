/*
 * Renders one node of a checkbox tree as an absolutely positioned row, then renders each of its
 * children as further instances of the same component, so a single root instance draws the whole
 * tree. A node's position comes from its Depth and its 1-based sibling index, which gives one
 * column per level. Check changes flow down by copying a node's state to all of its descendants.
 * They flow up through OnCheckChange, which lets the parent recompute its own state from its
 * children. AfterUpdate, AfterSelected and AfterUnSelected are relayed one hop at a time to the
 * top, and the TreeNode objects, not the markup, hold the check state that a script applies after
 * each render.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Models;
using ZennemexNetShared.Services;


namespace CalbeNex.Controls
{
    public class ZennemexCustomTreeNode : ComponentBase
    {
        private ElementReference inputElement;

        [Parameter]
        public TreeNode? NodeItem { get; set; }

        /// <summary>
        /// 1-based position among siblings, set by the parent as it loops over its children; it
        /// fixes the vertical offset, so the first child sits 48px down.
        /// </summary>
        [Parameter]
        public int Nth { get; set; } = 1;

        [Parameter]
        public bool ShowCheckBox { get; set; }

        /// <summary>
        /// Generated per instance and used as the input's id, as the label's for target and as the
        /// key the after-render script uses to find the checkbox.
        /// </summary>
        public string? Id { get; set; } = GuidHelper.RandomNoHexString();

        [Parameter]
        public EventCallback<CheckBoxState> OnCheckChange { get; set; }

        [Parameter]
        public EventCallback AfterUpdate { get; set; }

        [Parameter]
        public EventCallback<Guid> AfterUnSelected { get; set; }

        [Parameter]
        public EventCallback<Guid> AfterSelected { get; set; }

        [Inject]
        IJSRuntime jsRuntime { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Rendering requires NodeItem; there is no null branch on this path.
            var node = NodeItem!;

            builder.OpenElement(0, "div");
            // A row is hidden unless the node is visible and its Depth is above 0, so a Depth 0
            // node never shows and only its descendants appear; selected nodes get the highlighted
            // style.
            builder.AddAttribute(1, "class", "ps-1 py-1 tree-node justify-content-between pos-abs rounded-3 shadow-sm1 "
                + (node.IsVisible && node.Depth > 0 ? " d-flex " : " d-none ")
                + " "
                + (node.IsSelected ? " bg-app text-white rounded-3 shadow node-selected" : ""));
            // Each level is offset by 250.04 × 1.04 ≈ 260.04px, which matches the 260px column
            // spacing of the tree view: Depth 2 gives left:260.0416px, Depth 3 gives 520.0832px,
            // and Nth 3 gives top:144px. The invariant culture keeps the decimal separator a dot
            // in the CSS under any locale.
            builder.AddAttribute(2, "style", "left:" + ((node.Depth - 1) * 250.04 * 1.04).ToString(CultureInfo.InvariantCulture) + "px; top:" + (Nth * 48).ToString() + "px");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flex-grow-1 ps-2");

            if (ShowCheckBox)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "ps-2 d-flex");

                // A leaf shows its name before a switch-styled checkbox; a node with children puts
                // its label after a normal checkbox instead.
                if (node.Children.Count == 0)
                {
                    builder.OpenElement(7, "label");
                    builder.AddAttribute(8, "class", "form-check-label flex-grow-1");
                    builder.AddAttribute(9, "for", Id);
                    // Name is inserted as raw markup rather than text, so any HTML inside it is
                    // rendered.
                    builder.AddContent(10, (MarkupString)node.Name);
                    builder.CloseElement();
                }

                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", node.Children.Count > 0 ? "form-check" : "form-switch p-0");

                // Both branches build the same checkbox wired to CheckChange, and the second only
                // adds disabled; neither sets checked, because OnAfterRenderAsync applies the
                // state.
                if (!node.IsDisabled)
                {
                    builder.OpenElement(13, "input");
                    builder.AddAttribute(14, "class", "form-check-input fs-140");
                    builder.AddAttribute(15, "type", "checkbox");
                    builder.AddAttribute(16, "id", Id);
                    builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckChange));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(18, "input");
                    builder.AddAttribute(19, "class", "form-check-input fs-140");
                    builder.AddAttribute(20, "type", "checkbox");
                    builder.AddAttribute(21, "id", Id);
                    builder.AddAttribute(22, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckChange));
                    builder.AddAttribute(23, "disabled");
                    builder.CloseElement();
                }

                if (node.Children.Count > 0)
                {
                    builder.OpenElement(24, "label");
                    builder.AddAttribute(25, "class", "form-check-label py-2");
                    builder.AddAttribute(26, "for", Id);
                    builder.AddContent(27, (MarkupString)node.Name);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "p-2 b");
                builder.AddMarkupContent(30, "<i class=\"fas fa-circle fs-50 mr-2\"></i> ");
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "fs-110");
                builder.AddContent(33, (MarkupString)node.Name);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // Only nodes with children get the expand button; its style and arrow icon follow
            // IsSelected, which ClickItem toggles.
            if (node.Children.Count > 0)
            {
                builder.OpenElement(34, "div");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "btn btn-sm me-2 " + (node.IsSelected ? " btn-app " : " btn-light "));
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickItem));
                builder.OpenElement(38, "i");
                builder.AddAttribute(39, "class", "fa-solid " + (node.IsSelected ? " text-white fa-angles-right " : " text-app fa-angle-right ") + " mx-2");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            if (node.Children.Count > 0)
            {
                // p starts at 1, so children are numbered 1, 2, 3 in list order.
                int p = 1;
                foreach (var t in node.Children)
                {
                    // Every child gets callbacks bound to this instance, so its events arrive here
                    // first and are relayed upward instead of going straight to the tree view.
                    builder.OpenComponent<ZennemexCustomTreeNode>(40);
                    builder.AddComponentParameter(41, "NodeItem", t);
                    builder.AddComponentParameter(42, "Nth", p++);
                    builder.AddComponentParameter(43, "ShowCheckBox", ShowCheckBox);
                    builder.AddComponentParameter(44, "OnCheckChange", EventCallback.Factory.Create<CheckBoxState>(this, ChildCheckChange));
                    builder.AddComponentParameter(45, "AfterUpdate", EventCallback.Factory.Create(this, AfterChildUpdate));
                    builder.AddComponentParameter(46, "AfterSelected", EventCallback.Factory.Create<Guid>(this, AfterChildSelected));
                    builder.AddComponentParameter(47, "AfterUnSelected", EventCallback.Factory.Create<Guid>(this, AfterChildUnSelected));
                    builder.CloseComponent();
                }
            }
        }

        /// <summary>
        /// Runs after every render, not only the first, because a node's CheckState can change
        /// through its parent or children without this checkbox being clicked. The scripts run
        /// inside a thread-pool task after a 100 ms delay. Indeterminate exists only as a DOM
        /// property, so it cannot be rendered as an attribute and is set through eval.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await Task.Run(async () =>
           {
               await Task.Delay(100);

               if (ShowCheckBox)
               {
                   // Prefixes each script so that an element missing from the page is skipped
                   // instead of raising an error in the browser.
                   string ifStatement = "if(document.getElementById('" + Id + "') !== undefined && document.getElementById('" + Id + "') !== null) ";

                   // Clearing indeterminate first makes a node that moves from Indeterminate to
                   // Checked or Unchecked lose the dash before its new state is set.
                   await jsRuntime.InvokeVoidAsync("eval", ifStatement + "document.getElementById('" + Id + "').indeterminate = false");

                   switch (NodeItem?.CheckState)
                   {
                       case CheckBoxState.Checked:
                           await jsRuntime.InvokeVoidAsync("eval", ifStatement + "document.getElementById('" + Id + "').checked = true");
                           break;
                       case CheckBoxState.Unchecked:
                           await jsRuntime.InvokeVoidAsync("eval", ifStatement + "document.getElementById('" + Id + "').checked = false");
                           break;
                       case CheckBoxState.Indeterminate:
                           await jsRuntime.InvokeVoidAsync("eval", ifStatement + "document.getElementById('" + Id + "').indeterminate = true");
                           break;
                       // A null NodeItem or any other state leaves the box unchecked.
                       default:
                           await jsRuntime.InvokeVoidAsync("eval", ifStatement + "document.getElementById('" + Id + "').checked = false");
                           break;
                   }
               }
           });

            await base.OnAfterRenderAsync(firstRender);
        }
        /// <summary>
        /// Handles a click on this node's checkbox. The new state is stored first, so the parent's
        /// ChildCheckChange, reached through OnCheckChange, already sees it. A definite state is
        /// then pushed to every descendant, and AfterUpdate starts the chain that reaches the tree
        /// view. The callback tasks are not awaited.
        /// </summary>
        private void CheckChange(ChangeEventArgs e)
        {
            if (NodeItem is not null)
            {
                // e.Value is cast straight to bool; a checkbox onchange carries the checked flag.
                NodeItem.CheckState = getState((bool)e.Value!);

                OnCheckChange.InvokeAsync(NodeItem.CheckState);

                if (NodeItem.Children.Count > 0 && NodeItem.CheckState != CheckBoxState.Indeterminate)
                {
                    SetChildrenCheckChange(NodeItem.Children);
                }

                AfterUpdate.InvokeAsync();
            }
        }

        /// <summary>
        /// Recurses through the whole subtree and gives every descendant this node's state, not its
        /// direct parent's; checking a level-2 node, for example, checks its children and
        /// grandchildren alike.
        /// </summary>
        private void SetChildrenCheckChange(List<TreeNode> nodes)
        {
            nodes.ForEach(x =>
            {
                x.CheckState = NodeItem!.CheckState;

                if (x.Children.Count > 0)
                {
                    SetChildrenCheckChange(x.Children);
                }
            });
        }

        /// <summary>
        /// Relays a child's update upward unchanged, so an update from any depth reaches the tree
        /// view through each ancestor in turn.
        /// </summary>
        private void AfterChildUpdate()
        {
            AfterUpdate.InvokeAsync();
        }

        private CheckBoxState getState(bool v)
        {
            if (v)
            {
                return CheckBoxState.Checked;
            }
            else
            {
                return CheckBoxState.Unchecked;
            }

        }

        /// <summary>
        /// Recomputes this node from its direct children after one of them changed. Any checked or
        /// indeterminate child together with any unchecked child gives Indeterminate; no unchecked
        /// child gives Checked; no checked or indeterminate child gives Unchecked. If no child is
        /// in any of those three states, both later checks pass and Unchecked wins as the last
        /// assignment. This node does not raise OnCheckChange itself, so this step reaches only the
        /// direct parent.
        /// </summary>
        private void ChildCheckChange(CheckBoxState checkstate)
        {
            if (NodeItem is not null)
            {
                var chk = NodeItem.Children.Find(x => x.CheckState == CheckBoxState.Checked || x.CheckState == CheckBoxState.Indeterminate);
                var unchk = NodeItem.Children.Find(x => x.CheckState == CheckBoxState.Unchecked);

                if (unchk != null && chk != null)
                {
                    NodeItem.CheckState = CheckBoxState.Indeterminate;
                }
                else
                {
                    if (unchk == null)
                    {
                        NodeItem.CheckState = CheckBoxState.Checked;
                    }

                    if (chk == null)
                    {
                        NodeItem.CheckState = CheckBoxState.Unchecked;
                    }
                }
            }


        }

        /// <summary>
        /// Toggles selection and flips IsVisible on each direct child, so selecting a node shows
        /// its children in the next column and a second click hides them; grandchildren keep their
        /// own flags. The node's Id is then reported upward through AfterSelected or
        /// AfterUnSelected.
        /// </summary>
        private async void ClickItem()
        {
            if (NodeItem is not null)
            {
                NodeItem.IsSelected = !NodeItem.IsSelected;

                NodeItem.Children.ForEach(x =>
                {
                    x.IsVisible = !x.IsVisible;

                });

                if (NodeItem.IsSelected)
                {
                    await AfterSelected!.InvokeAsync(NodeItem.Id);
                }
                else
                {
                    await AfterUnSelected!.InvokeAsync(NodeItem.Id);
                }

            }

        }

        /// <summary>
        /// Forwards a descendant's Id unchanged, so the tree view receives the Id of the node that
        /// was actually clicked.
        /// </summary>
        private async void AfterChildSelected(Guid id)
        {
            await AfterSelected!.InvokeAsync(id);
        }

        private async void AfterChildUnSelected(Guid id)
        {
            await AfterUnSelected!.InvokeAsync(id);
        }
    }
}
