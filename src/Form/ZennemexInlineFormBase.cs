/*
 * Adds inline row editing to the form base, using one type TC for both the grid row and the form
 * model, and marking rows in edit mode through an IsEdit flag in their AdditionalData JSON.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Components;
using CalbeNex.ControlsLite;
using ZennemexNetShared.Services;

namespace CalbeNex.Form;

public abstract class ZennemexInlineFormBase<TC> : ZennemexFormBase<TC, TC> where TC : class
{
    [Inject] protected ZennemexValidationTriggerService zennemexValidationTriggerService { get; set; }

    /// <summary>
    /// The new row goes to the top of the current page and opens in edit mode.
    /// </summary>
    protected void OnInlineAddNew()
    {
        TC item = GenericHelper.InstanceOf<TC>();
        item.SetAdditionalData();
        var additionalData = item.GetType().GetProperty("AdditionalData")?.GetValue(item) as JsonObject;
        additionalData["IsEdit"] = true;
        dataSource.Insert(0, item);
        OnEdit(item);
    }

    protected void OnInlineEdit(TC item)
    {
        item.SetFromAdditionalData();
        var additionalData = item.GetType().GetProperty("AdditionalData")?.GetValue(item) as JsonObject;
        additionalData["IsEdit"] = true;

        OnEdit(item);
    }

    /// <summary>
    /// Registered child callbacks run first, then data-annotation validation over all properties;
    /// an invalid row stays in edit mode. SaveAsync(param) is called directly, so the SaveApi
    /// length check and OnServerValidationAsync are not applied.
    /// </summary>
    protected void OnInlineSave(TC item)
    {
        zennemexValidationTriggerService.TriggerChildFunction(item);

        if (!Validator.TryValidateObject(item, new ValidationContext(item), new List<ValidationResult>(), true))
            return;

        var additionalData = item.GetType().GetProperty("AdditionalData")?.GetValue(item) as JsonObject;
        additionalData["IsEdit"] = false;

        model = item;
        var param = PrepareForSave();
        SaveAsync(param);
    }
}
