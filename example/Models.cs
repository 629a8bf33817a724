/*
 * Two models of one item. Item mirrors a stored row: its PrimaryInfo holds JSON object text, which
 * AdditionalDataService.SetAdditionalData copies into AdditionalData and SetFromAdditionalData
 * copies back onto same-named properties such as Description, TagIds and IsUrgent. ItemInput is
 * the edit form's model; its attributes carry labels, validation ranges and change hooks.
 * ItemInput has no AdditionalData, so both AdditionalDataService methods return at once on it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Nodes;
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Models;
using ZennemexNetShared.Services;

namespace Example;

/// <summary>
/// A row of the stub's Item table; Description, TagIds and IsUrgent live in its PrimaryInfo JSON column.
/// </summary>
public class Item
{
    public int Id { get; set; }
    [Required, Display(Name = "Name")] public string Name { get; set; } = "";
    public decimal Price { get; set; }
    /// <summary>
    /// The default of 1 already passes the range, while 0 or anything above 1000 fails validation.
    /// </summary>
    [Range(1, 1000)] public int Quantity { get; set; } = 1;
    public DateTime? OrderDate { get; set; }
    public string? StartTime { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// CategoryId starts at 0, so the form stays invalid with "Pick a category" until a real id is
    /// set.
    /// </summary>
    [Range(1, int.MaxValue, ErrorMessage = "Pick a category")] public int CategoryId { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// "{}" parses to an empty JsonObject, so SetAdditionalData creates AdditionalData but adds no
    /// keys. A null value is not a string and is skipped.
    /// </summary>
    public string PrimaryInfo { get; set; } = "{}";
    [JsonPropInfo(ColumnType.PrimaryInfo), Required] public string Description { get; set; } = "";
    /// <summary>
    /// MinLength counts the list's elements here, so the default empty list fails with "Pick a
    /// tag".
    /// </summary>
    [JsonPropInfo(ColumnType.PrimaryInfo), MinLength(1, ErrorMessage = "Pick a tag")] public List<int> TagIds { get; set; } = new();
    [JsonPropInfo(ColumnType.PrimaryInfo)] public bool IsUrgent { get; set; }
    /// <summary>
    /// SetFromAdditionalData writes a JSON value to string properties as its text. Other types are
    /// deserialized with numbers allowed as strings, so "5" can fill an int.
    /// </summary>
    public JsonObject? AdditionalData { get; set; }
}

/// <summary>
/// The edit dialog's model: one field for each input control.
/// </summary>
public class ItemInput
{
    public int Id { get; set; }
    [Required, Display(Name = "Name")] public string Name { get; set; } = "";
    [Display(Name = "Price")] public decimal Price { get; set; }
    /// <summary>
    /// Besides the 1–1000 range, a change runs the page method named QuantityChanged.
    /// </summary>
    [Display(Name = "Quantity"), Range(1, 1000), OnInputChange("QuantityChanged")] public int Quantity { get; set; } = 1;
    [Display(Name = "Order date"), ValidateOnInputChange] public DateTime OrderDate { get; set; } = DateTime.Today;
    [Display(Name = "Start time")] public string? StartTime { get; set; }
    [Display(Name = "Active")] public bool IsActive { get; set; }
    [Display(Name = "Category")] public int CategoryId { get; set; }
    public string? Notes { get; set; }
    [JsonPropInfo(ColumnType.PrimaryInfo), Display(Name = "Color")] public string Color { get; set; } = "";
    [JsonPropInfo(ColumnType.PrimaryInfo), Display(Name = "Description")] public string Description { get; set; } = "";
    [JsonPropInfo(ColumnType.PrimaryInfo), Display(Name = "Tags")] public List<int> TagIds { get; set; } = new();
    [JsonPropInfo(ColumnType.PrimaryInfo), Display(Name = "Regions")] public List<int> RegionIds { get; set; } = new();
    [JsonPropInfo(ColumnType.PrimaryInfo), Display(Name = "Subgroup item")] public int SubgroupItemId { get; set; }
    [JsonPropInfo(ColumnType.PrimaryInfo), Display(Name = "Group item")] public int GroupItemId { get; set; }
    [JsonPropInfo(ColumnType.PrimaryInfo), Display(Name = "Urgent")] public bool IsUrgent { get; set; }
    [JsonPropInfo(ColumnType.PrimaryInfo), Display(Name = "Priority")] public int Priority { get; set; }
    [JsonPropInfo(ColumnType.PrimaryInfo), Display(Name = "Files")] public List<UploadResult> Files { get; set; } = new();
    /// <summary>
    /// A plain TreeNode with no children by default; it is not kept in PrimaryInfo.
    /// </summary>
    [Display(Name = "Param types")] public TreeNode Tree { get; set; } = new();
    [Display(Name = "Levels")] public TreeNode Levels { get; set; } = new();
    public decimal Total { get; set; }
}
