/*
 * Provides a generic Blazor form input for picking a value from a three-level hierarchy of groups,
 * subgroups and items. It derives from InputBase, so the chosen value goes into the edit context
 * and its validation. The DataSource setter can prepend synthetic All and None entries. Clicking
 * an item converts its value to TItem and assigns CurrentValue, and FormatValueAsString walks the
 * hierarchy back to build the displayed text.
 */
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using CalbeNex.Models;
using ZennemexNetShared.Services;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;

namespace CalbeNex.Controls
{
    public partial class ZennemexDropDownWithGrandParent<TItem> : InputBase<TItem>
    {
        [Parameter] public string Id { get; set; } = string.Empty;

        /// <summary>
        /// A null list becomes an empty one. Each synthetic entry is inserted only if no top-level
        /// entry already has its value, so assigning the same list again adds no duplicates.
        /// </summary>
        [Parameter] [EditorRequired] public List<ValueTextGrandParent> DataSource { get { return datasource; } 
            set { 
              datasource = value ?? new();

                if (ShowAllOption)
                {
                    if (datasource.FindIndex(x => x.Value == -1) < 0)
                        datasource.Insert(0, new ValueTextGrandParent { Value = -1, Text = "- All -" });
                }
                // None is inserted at index 0 after All, so when both flags are set None comes
                // first and All second. None is nested three levels deep because
                // FormatValueAsString only matches values at the item level.
                if (ShowNoneOption)
                {
                    TItem dv = default(TItem);

                    if (datasource.FindIndex(x => x.Value == dv) < 0)
                        datasource.Insert(0, new ValueTextGrandParent { Value = dv, Text = "", Children = new() { new ValueTextParent { Value = dv, Text = "", Children = new() { new ValueText { Value = dv, Text = "- None - " }  } } } });
                }
            
            } }

        [Parameter] public ValueText? SelectedItem { get; set; }
        [Parameter] public string Label { get; set; } = string.Empty;
        [Parameter] [EditorRequired] public Expression<Func<TItem>> ValidationFor { get; set; } = default!;
        [Parameter] public bool HideErrorSpace { get; set; }
        [Parameter] public bool IsDisabled { get; set; }
        [Parameter] public bool HideLabel { get; set; }
        [Parameter] public bool ShowAllOption { get; set; }
        [Parameter] public bool ShowNoneOption { get; set; }

        /// <summary>
        /// An explicit Label wins; otherwise the caption is the DisplayAttribute Name on the bound
        /// model property, or empty if there is none.
        /// </summary>
        private string LabelCaption => (Label != null && Label.Length > 0) ? Label :
            FieldIdentifier.Model.GetType().GetProperty(FieldIdentifier.FieldName)?.GetCustomAttribute<DisplayAttribute>(true)?.Name ?? "";

        private IEnumerable<ValueTextGrandParent> FilteredDataSource
        {
            get
            {
                return DataSource;
            }
        }

        [Parameter] public string DropDownMenuStyles { get; set; } = "";

        private List<ValueTextGrandParent> datasource = new();
        private string SearchText = "";
        /// <summary>
        /// Maps the "invalid" class that InputBase adds after failed validation to "is-invalid" for
        /// styling.
        /// </summary>
        private string ValidationCssClass => (CssClass.Split(' ').Contains("invalid")) ? "is-invalid" : "";
        /// <summary>
        /// Uses the formatted text, so a value missing from DataSource counts as having no text.
        /// </summary>
        private string HasTextCssClass => (CurrentValueAsString ?? "").Length > 0 ? "hastext" : "";

        protected override Task OnInitializedAsync()
        {
            // if user doesn't provide Id -> get random value
            if (string.IsNullOrEmpty(Id))
            {
                // Gives each instance its own element id when the caller sets none.
                Id = GuidHelper.RandomNoHexString();
            }
            SearchText = "";
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Input that cannot be converted becomes default instead of raising a validation error. So
        /// this always returns true with an empty message.
        /// </summary>
        protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out TItem result, [NotNullWhen(false)] out string? validationErrorMessage)
        {
            try
            {
                if (value == null)
                    result = default;
                else
                {
                    // Convert.ChangeType cannot target Nullable<T>, so the underlying type is
                    // used, for example int for int?.
                    Type type = (Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem));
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

        /// <summary>
        /// Markup content is emitted unescaped, while plain text is escaped. A null text renders as
        /// empty.
        /// </summary>
        private static RenderFragment ItemText(string? htmlText, string? text) => builder =>
        {
            if (htmlText != null)
                builder.AddMarkupContent(0, htmlText);
            else
                builder.AddContent(1, text ?? "");
        };

        protected void ClickItem(ValueText inneritem)
        {
            // Uses the same nullable unwrapping as the parse path. Assigning CurrentValue lets
            // InputBase raise ValueChanged and notify the edit context.
            Type type = (Nullable.GetUnderlyingType(typeof(TItem)) ?? typeof(TItem));
            if (inneritem.Value != null)
                CurrentValue = (TItem)Convert.ChangeType(inneritem.Value, type);
            else
                CurrentValue = inneritem.Value;
        }

        protected override string FormatValueAsString(TItem? value)
        {
            // Takes the first group and subgroup containing a matching item. If the value appears
            // under several groups, the earliest one labels it. Returns empty when nothing
            // matches.
            var gp = DataSource.Find(x => x.Children.Any(y => y.Children.Any(z => z.Value == value)));
            if (gp == null) return "";
            var pa = gp.Children.Find(y => y.Children.Any(z => z.Value == value));
            if (pa == null) return "";
            var ch = pa.Children.FirstOrDefault(z => z.Value == value);
            if (ch == null) return "";

            // When group and subgroup share a text, the name is shown once, e.g. "Fruit - Apple"
            // rather than "Fruit - Fruit - Apple"; when both are empty, as for None, only the
            // item's text is shown.
            if (gp.Text != pa.Text)
                return $"{gp.Text} - {pa.Text} - {ch.Text}";

            return gp.Text.Length > 0 ? $"{gp.Text} - {ch.Text}" : ch.Text;
        }

    }
}
