/*
 * Binds a TreeNode tree to a form as an input component. It draws six fixed 250px level columns,
 * 260px apart, and places one root tree-node component with checkboxes on top of them. Changes
 * inside the tree arrive through AfterNodeUpdate, which pushes the same Value back through
 * ValueChanged, tells the EditContext the field changed and then has TreeViewService recompute
 * parent check states. When a node is selected, the view clears the selection on that node's
 * siblings. Validation messages come from the required ValidationFor expression.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using ZennemexNetShared.Models;
using ZennemexNetShared.Services;
using System.Diagnostics.CodeAnalysis;

namespace CalbeNex.Controls
{
    public class ZennemexCustomTreeView : InputBase<TreeNode>
    {
        [Parameter]
        [EditorRequired]
        public Expression<Func<TreeNode>> ValidationFor { get; set; }


        [Parameter]
        public string? Id { get; set; }

        [Parameter]
        public bool IsDisabled { get; set; }

        [Parameter]
        public string Label { get; set; } = string.Empty;

        [Parameter]
        public string Type { get; set; } = "text";

        [Parameter]
        public bool HideErrorSpace { get; set; }

        /// <summary>
        /// An explicit Label wins. Otherwise the caption is read by reflection from the
        /// DisplayAttribute on the bound property named by FieldIdentifier, and it is empty when
        /// the property or attribute is missing or the attribute has no Name.
        /// </summary>
        private string? LabelCaption
        {
            get
            {

                if (Label != null && Label.Length > 0) return Label;

                var fieldInfo = FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName);

                var displayAttribut = fieldInfo?.GetCustomAttribute<DisplayAttribute>(true);

                if (displayAttribut is null) return "";

                return displayAttribut.Name ?? "";
            }
        }

        /// <summary>
        /// Splits CssClass on spaces, so only the exact token invalid yields is-invalid and a class
        /// such as invalid-x does not match.
        /// </summary>
        private string ValidationCssClass =>
            CssClass.Split(' ').Contains("invalid") ? "is-invalid" : "";

        private string HasTextCssClass =>
        (CurrentValueAsString ?? "") == "" ? "" : "hastext";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-control-wrapper");

            if (!string.IsNullOrWhiteSpace(LabelCaption))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "class", "form-control-label");
                builder.AddAttribute(4, "for", Id);
                builder.AddContent(5, LabelCaption);
                builder.CloseElement();
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "pos-rel vhm-90");
            // Column backgrounds sit at left 0, 260 and on up to 1300px, the same steps the tree
            // node computes from Depth, so levels 1 to 6 line up with these columns and deeper
            // nodes render past the last one.
            builder.AddMarkupContent(8, "<div class=\"pos-abs d-flex bg-light rounded-4 h-100\" style=\"width:250px; left:0px; overflow-y:auto;\">&nbsp;</div>");
            builder.AddMarkupContent(9, "<div class=\"pos-abs d-flex bg-light rounded-4 h-100\" style=\"width:250px; left:260px; overflow-y:auto;\">&nbsp;</div>");
            builder.AddMarkupContent(10, "<div class=\"pos-abs d-flex bg-light rounded-4 h-100\" style=\"width:250px; left:520px; overflow-y:auto;\">&nbsp;</div>");
            builder.AddMarkupContent(11, "<div class=\"pos-abs d-flex bg-light rounded-4 h-100\" style=\"width:250px; left:780px; overflow-y:auto;\">&nbsp;</div>");
            builder.AddMarkupContent(12, "<div class=\"pos-abs d-flex bg-light rounded-4 h-100\" style=\"width:250px; left:1040px; overflow-y:auto;\">&nbsp;</div>");
            builder.AddMarkupContent(13, "<div class=\"pos-abs d-flex bg-light rounded-4 h-100\" style=\"width:250px; left:1300px; overflow-y:auto;\">&nbsp;</div>");

            builder.AddMarkupContent(14, "<div class=\"pos-abs title\" style=\"left:0px;width: 250px;\">Level 1</div>");
            builder.AddMarkupContent(15, "<div class=\"pos-abs title\" style=\"left:260px;width: 250px;\">Level 2</div>");
            builder.AddMarkupContent(16, "<div class=\"pos-abs title\" style=\"left:520px;width: 250px;\">Level 3</div>");
            builder.AddMarkupContent(17, "<div class=\"pos-abs title\" style=\"left:780px;width: 250px;\">Level 4</div>");
            builder.AddMarkupContent(18, "<div class=\"pos-abs title\" style=\"left:1040px;width: 250px;\">Level 5</div>");
            builder.AddMarkupContent(19, "<div class=\"pos-abs title\" style=\"left:1300px;width: 250px;\">Level 6</div>");

            // Only the root is passed in; the node creates its children and their callbacks
            // itself. OnCheckChange is not set on the root.
            builder.OpenComponent<ZennemexCustomTreeNode>(20);
            builder.AddComponentParameter(21, "NodeItem", Value);
            builder.AddComponentParameter(22, "ShowCheckBox", true);
            builder.AddComponentParameter(23, "AfterUpdate", EventCallback.Factory.Create(this, AfterNodeUpdate));
            builder.AddComponentParameter(24, "AfterSelected", EventCallback.Factory.Create<Guid>(this, AfterSelected));
            builder.AddComponentParameter(25, "AfterUnSelected", EventCallback.Factory.Create<Guid>(this, AfterUnSelected));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "pos-rel");
            builder.OpenElement(28, "div");
            // When HideErrorSpace is false, the message is absolutely positioned and the py-3
            // spacer below reserves room for it; when true, the message flows in place with a
            // smaller spacer.
            builder.AddAttribute(29, "class", "invalid-feedback  " + (!HideErrorSpace ? "pos-abs" : ""));
            builder.OpenComponent<ValidationMessage<TreeNode>>(30);
            builder.AddComponentParameter(31, "For", ValidationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", !HideErrorSpace ? "py-3" : "py-1");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Makes sure Id is never empty, so the label's for attribute always has a value.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            if (string.IsNullOrEmpty(Id))
            {
                Id = GuidHelper.RandomNoHexString();
            }
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// A null string yields an empty TreeNode, and anything else is read as JSON, again falling
        /// back to an empty node when it deserializes to null. The method always reports success
        /// with an empty message; malformed JSON surfaces as the exception Deserialize throws.
        /// </summary>
        protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out TreeNode result, [NotNullWhen(false)] out string? validationErrorMessage)
        {
            result = value is null ? new TreeNode() : JsonSerializer.Deserialize<TreeNode>(value) ?? new TreeNode();
            validationErrorMessage = "";
            return true;
        }

        /// <summary>
        /// Value is the same object the nodes changed, so ValueChanged passes the updated tree back
        /// by reference; the field change is announced before TreeViewService adjusts parent
        /// states.
        /// </summary>
        private void AfterNodeUpdate()
        {
            ValueChanged.InvokeAsync(Value);
            EditContext.NotifyFieldChanged(FieldIdentifier);
            if (Value is not null)
            {
                TreeViewService.SetParentCheckState(Value);
            }

        }

        /// <summary>
        /// Asks Value to clear IsSelected for every other child of the clicked node's parent,
        /// leaving the clicked node as the selected sibling; nothing happens when FindParentNode
        /// returns null.
        /// </summary>
        private void AfterSelected(Guid nodeid)
        {
            var parent = Value?.FindParentNode(nodeid);
            if (parent is not null)
            {
                var siblings = parent.Children.Where(x => x.Id != nodeid);

                foreach (var sibling in siblings)
                {
                    Value?.SetIsSelected(sibling.Id, false);
                }

            }


        }

        /// <summary>
        /// The node already cleared its own flag in ClickItem; clearing it again by Id and calling
        /// StateHasChanged re-renders the view with the change.
        /// </summary>
        private void AfterUnSelected(Guid nodeid)
        {
            Value?.SetIsSelected(nodeid, false);

            StateHasChanged();
        }
    }
}
