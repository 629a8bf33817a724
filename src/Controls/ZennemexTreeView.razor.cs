/*
 * Shows a TreeNode hierarchy as nested checkboxes bound to a form field. ZennemexTreeView hands
 * its Value to a root ZennemexTreeNode, and each node renders its children as further
 * ZennemexTreeNode components. Node components write CheckState straight into the TreeNode objects
 * they are given, which are shared with the view's Value. Checking a box copies its state to all
 * descendants and makes the direct parent recompute its own state from its children. Each change
 * bubbles up through AfterUpdate to ZennemexTreeView, which reports it to the form and calls
 * TreeViewService.SetParentCheckState. Checkbox marks are written by JavaScript after render
 * rather than as rendered attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Models;
using ZennemexNetShared.Services;
using Microsoft.JSInterop;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;

namespace CalbeNex.Controls
{
    #region code
    #region code Blazor
        #region code Blazor TreeView
            #region code Blazor TreeView 2024-10-29
                #region TreeNode component
                /*
                TreeNode 재귀 처리를 위한 별도 컴포넌트 
                 */
    public class ZennemexTreeNode : ComponentBase
    {
        /// <summary>
        /// CheckState changes made here are written into this object, which the parent's Children
        /// list also holds. The parent component and ZennemexTreeView's Value therefore see them
        /// without any copy being passed back.
        /// </summary>
        [Parameter]
        public TreeNode NodeItem { get; set; }

        [Parameter]
        public bool ShowCheckBox { get; set; }

        /// <summary>
        /// Set by a parent node to its ChildCheckChange. The root node that ZennemexTreeView
        /// creates gets no handler, so invoking it there does nothing.
        /// </summary>
        [Parameter]
        public EventCallback<CheckBoxState> OnCheckChange { get; set; }

        /// <summary>
        /// Raised after any check change in this node or anywhere in its subtree, and relayed
        /// through each ancestor up to ZennemexTreeView.
        /// </summary>
        [Parameter]
        public EventCallback AfterUpdate { get; set; }

        [Inject]
        private IJSRuntime jsRuntime { get; set; }

        /// <summary>
        /// Generated per component instance and used as the checkbox id, so both the label and the
        /// script in OnAfterRenderAsync find this node's box.
        /// </summary>
        public string Id { get; set; } = GuidHelper.RandomNoHexString();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-2");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-row px-2");
            if (ShowCheckBox)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "px-2");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "form-check");
                // The disabled branch differs only by the bare disabled attribute. Its onchange
                // handler stays attached, but a disabled box raises no change in the browser.
                if (!NodeItem.IsDisabled)
                {
                    builder.OpenElement(12, "input");
                    builder.AddAttribute(13, "class", "form-check-input");
                    builder.AddAttribute(14, "type", "checkbox");
                    builder.AddAttribute(15, "id", Id);
                    builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckChange));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(18, "input");
                    builder.AddAttribute(19, "class", "form-check-input");
                    builder.AddAttribute(20, "type", "checkbox");
                    builder.AddAttribute(21, "id", Id);
                    builder.AddAttribute(22, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckChange));
                    builder.AddAttribute(23, "disabled");
                    builder.CloseElement();
                }
                builder.OpenElement(25, "label");
                builder.AddAttribute(26, "class", "form-check-label");
                builder.AddAttribute(27, "for", Id);
                // Name is inserted as raw markup, so any HTML in it renders as elements rather
                // than as text.
                builder.AddContent(29, (MarkupString)NodeItem.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "p-2 b");
                builder.AddMarkupContent(33, "<i class=\"fas fa-circle fs-50 mr-2\"></i> ");
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "fs-110");
                builder.AddContent(37, (MarkupString)NodeItem.Name);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Children render as nested components at every depth. ShowCheckBox is passed down
            // unchanged, and each child gets this node's ChildCheckChange and AfterChildUpdate
            // handlers.
            if (NodeItem.Children.Count > 0)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "px-3 py-1 ms-4");
                foreach (TreeNode child in NodeItem.Children)
                {
                    builder.OpenComponent<ZennemexTreeNode>(41);
                    builder.AddComponentParameter(42, "NodeItem", child);
                    builder.AddComponentParameter(43, "ShowCheckBox", ShowCheckBox);
                    builder.AddComponentParameter(44, "OnCheckChange", EventCallback.Factory.Create<CheckBoxState>(this, ChildCheckChange));
                    builder.AddComponentParameter(45, "AfterUpdate", EventCallback.Factory.Create(this, AfterChildUpdate));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Runs after every render, not only the first. It waits 300 ms and then sets the box's
        /// indeterminate and checked properties through eval, because no checked attribute is ever
        /// rendered and indeterminate has no HTML attribute. Indeterminate is cleared first, so a
        /// node leaving that state loses the dash.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await Task.Run(async () =>
            {
                await Task.Delay(300);
                if (ShowCheckBox)
                {
                    // Guard prefix that makes each script do nothing when the element is absent,
                    // for example after the node was removed during the delay.
                    string ifs = "if(document.getElementById('" + Id + "') !== undefined && document.getElementById('" + Id + "') !== null) ";
                    await jsRuntime.InvokeVoidAsync("eval", ifs + "document.getElementById('" + Id + "').indeterminate = false");
                    switch (NodeItem.CheckState)
                    {
                        case CheckBoxState.Checked:
                            await jsRuntime.InvokeVoidAsync("eval", ifs + "document.getElementById('" + Id + "').checked = true");
                            break;
                        case CheckBoxState.Unchecked:
                            await jsRuntime.InvokeVoidAsync("eval", ifs + "document.getElementById('" + Id + "').checked = false");
                            break;
                        // Only indeterminate is set here, so the checked property keeps whatever
                        // value the box already had.
                        case CheckBoxState.Indeterminate:
                            await jsRuntime.InvokeVoidAsync("eval", ifs + "document.getElementById('" + Id + "').indeterminate = true");
                            break;
                        // Any other state value is shown as unchecked.
                        default:
                            await jsRuntime.InvokeVoidAsync("eval", ifs + "document.getElementById('" + Id + "').checked = false");
                            break;
                    }
                }
            });
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// e.Value is the checkbox's bool checked value. The parent is notified before the
        /// descendants change, which is enough because the parent reads only its direct children,
        /// this node included. None of the handlers are awaited.
        /// </summary>
        private void CheckChange(ChangeEventArgs e)
        {
            NodeItem.CheckState = getState((bool)e.Value);
            OnCheckChange.InvokeAsync(NodeItem.CheckState);
            if (NodeItem.Children.Count > 0 && NodeItem.CheckState != CheckBoxState.Indeterminate)
            {
                // Checking or unchecking a node sets the same state on every descendant, however
                // deep.
                SetChildrenCheckChange(NodeItem.Children);
            }
            AfterUpdate.InvokeAsync();
        }

        /// <summary>
        /// Each level is given the state of this component's NodeItem, not of the node being
        /// visited, so the whole subtree ends with one value.
        /// </summary>
        private void SetChildrenCheckChange(List<TreeNode> nodes)
        {
            nodes.ForEach(x =>
            {
                x.CheckState = NodeItem.CheckState;
                if (x.Children.Count > 0)
                {
                    SetChildrenCheckChange(x.Children);
                }
            });
        }

        /// <summary>
        /// Relays a child's update one level up, so a change deep in the tree reaches
        /// ZennemexTreeView through each ancestor in turn.
        /// </summary>
        private void AfterChildUpdate()
        {
            AfterUpdate.InvokeAsync();
        }

        private CheckBoxState getState(bool v)
        {
            return v ? CheckBoxState.Checked : CheckBoxState.Unchecked;
        }

        /// <summary>
        /// Recomputes this node from its direct children only, counting an Indeterminate child as
        /// checked. Children Checked and Unchecked give Indeterminate; Checked and Indeterminate
        /// give Checked, since none is Unchecked; all Unchecked gives Unchecked. This node's own
        /// OnCheckChange is not raised, so grandparents are not recomputed along this path.
        /// </summary>
        private void ChildCheckChange(CheckBoxState checkstate)
        {
            TreeNode checkedChild = NodeItem.Children.Find(x => x.CheckState == CheckBoxState.Checked || x.CheckState == CheckBoxState.Indeterminate);
            TreeNode uncheckedChild = NodeItem.Children.Find(x => x.CheckState == CheckBoxState.Unchecked);
            if (uncheckedChild != null && checkedChild != null)
            {
                NodeItem.CheckState = CheckBoxState.Indeterminate;
                return;
            }
            if (uncheckedChild == null)
            {
                NodeItem.CheckState = CheckBoxState.Checked;
            }
            // With neither kind found, both assignments run and Unchecked wins.
            if (checkedChild == null)
            {
                NodeItem.CheckState = CheckBoxState.Unchecked;
            }
        }
    }
                #endregion TreeNode component
            #endregion code Blazor TreeView 2024-10-29
            #region code Blazor zennemex-treeview 2024-11-05
    /// <summary>
    /// Form input whose value is the root TreeNode. The tree is edited in place by the node
    /// components rather than through CurrentValueAsString.
    /// </summary>
    public class ZennemexTreeView : InputBase<TreeNode>
    {
        /// <summary>
        /// Used only as For on the ValidationMessage under the tree.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public Expression<Func<TreeNode>> ValidationFor { get; set; }

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public bool IsDisabled { get; set; }

        [Parameter]
        public bool HideErrorSpace { get; set; }

        [Parameter]
        public string Label { get; set; } = string.Empty;

        [Parameter]
        public string Type { get; set; } = "text";

        /// <summary>
        /// Same lookup as the text box: Label first, then the bound property's Display name, and
        /// otherwise empty, which hides the label.
        /// </summary>
        private string LabelCaption
        {
            get
            {
                if (Label != null && Label.Length > 0)
                {
                    return Label;
                }
                PropertyInfo property = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName);
                DisplayAttribute display = property?.GetCustomAttribute<DisplayAttribute>(true);
                if (display == null)
                {
                    return "";
                }
                return display.Name ?? "";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-control-wrapper");
            // There is no HideLabel here, so the label is shown whenever a caption exists.
            if (!string.IsNullOrWhiteSpace(LabelCaption))
            {
                builder.OpenElement(3, "label");
                builder.AddAttribute(4, "class", "form-control-label");
                builder.AddAttribute(5, "for", Id);
                builder.AddContent(7, LabelCaption);
                builder.CloseElement();
            }

            builder.OpenElement(8, "div");
            builder.OpenComponent<ZennemexTreeNode>(10);
            // The root node receives Value itself, so the node components change the bound tree
            // directly. Checkboxes are always shown in this view.
            builder.AddComponentParameter(11, "NodeItem", Value);
            builder.AddComponentParameter(12, "ShowCheckBox", true);
            // AfterNodeUpdate is where the form learns of every check change in the tree.
            builder.AddComponentParameter(13, "AfterUpdate", EventCallback.Factory.Create(this, AfterNodeUpdate));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "pos-rel");
            builder.OpenElement(18, "div");
            // HideErrorSpace drops pos-abs from the message box and shrinks the spacer below from
            // py-3 to py-1, as in the text box.
            builder.AddAttribute(19, "class", "invalid-feedback  " + (!HideErrorSpace ? "pos-abs" : ""));
            builder.OpenComponent<ValidationMessage<TreeNode>>(21);
            builder.AddComponentParameter(22, "For", ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", !HideErrorSpace ? "py-3" : "py-1");
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override Task OnInitializedAsync()
        {
            // A generated Id fills the label's for attribute when the caller gives none.
            if (string.IsNullOrEmpty(Id))
            {
                Id = GuidHelper.RandomNoHexString();
            }
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Reads JSON text into a TreeNode. Null text or a JSON null becomes an empty TreeNode, and
        /// a returned result is always reported as success with an empty message.
        /// </summary>
        protected override bool TryParseValueFromString(string value, [MaybeNullWhen(false)] out TreeNode result, [NotNullWhen(false)] out string validationErrorMessage)
        {
            if (value == null)
            {
                result = new TreeNode();
            }
            else
            {
                result = JsonSerializer.Deserialize<TreeNode>(value) ?? new TreeNode();
            }
            validationErrorMessage = "";
            return true;
        }

        /// <summary>
        /// Value is never reassigned because the nodes change it in place, so the change is pushed
        /// explicitly. ValueChanged hands the same tree to the parent binding, and
        /// NotifyFieldChanged raises the EditContext's field-changed event. Both run before
        /// SetParentCheckState, and ValueChanged is not awaited.
        /// </summary>
        private void AfterNodeUpdate()
        {
            ValueChanged.InvokeAsync(Value);
            EditContext.NotifyFieldChanged(FieldIdentifier);
            // A null Value skips only the service call; the form has already been notified.
            if (Value == null)
            {
                return;
            }
            TreeViewService.SetParentCheckState(Value);
        }
    }
            #endregion code Blazor zennemex-treeview 2024-11-05
        #endregion code Blazor TreeView
    #endregion code Blazor
    #endregion code
}
