using System.Text.Json;
using System.Text.Json.Nodes;
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Models;

namespace ZennemexNetShared.Services;

public static class GuidHelper
{
    /// <summary>
    /// A fresh random id of letters only (each hex digit of a new Guid becomes a letter a-p), fit
    /// for an HTML id used in a #id selector.
    /// </summary>
    public static string RandomNoHexString() =>
        string.Concat(Guid.NewGuid().ToString("N").Select(c => (char)('a' + Convert.ToInt32(c.ToString(), 16))));
}

public static class GenericHelper
{
    public static T InstanceOf<T>() => Activator.CreateInstance<T>();
}

public static class ExceptionHandler
{
    /// <summary>
    /// The exception's message followed by its inner exceptions' messages.
    /// </summary>
    public static string GetMessage(Exception ex) =>
        ex.InnerException == null ? ex.Message : ex.Message + " " + GetMessage(ex.InnerException);
}

public enum enumDataBaseType { MySql }

public static class ZennemexDatabaseEngine
{
    public static enumDataBaseType DataBaseType { get; set; } = enumDataBaseType.MySql;
}

public static class TreeViewService
{
    /// <summary>
    /// Recomputes every parent's CheckState from its children, bottom-up: all checked gives
    /// checked, none gives unchecked, anything else indeterminate.
    /// </summary>
    public static void SetParentCheckState(TreeNode node)
    {
        if (node.Children.Count == 0) return;
        node.Children.ForEach(SetParentCheckState);
        node.CheckState = node.Children.All(x => x.CheckState == CheckBoxState.Checked) ? CheckBoxState.Checked
            : node.Children.All(x => x.CheckState == CheckBoxState.Unchecked) ? CheckBoxState.Unchecked
            : CheckBoxState.Indeterminate;
    }
}

/// <summary>
/// Stores the property inside the model's JSON column Column.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class JsonPropInfoAttribute(ColumnType column) : Attribute
{
    public ColumnType Column { get; } = column;
}

/// <summary>
/// Names the page method that runs when the property changes.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class OnInputChangeAttribute(string method) : Attribute
{
    public string Method { get; } = method;
}

/// <summary>
/// Validates the form when the property changes.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ValidateOnInputChangeAttribute : Attribute
{
}

/// <summary>
/// An item's AdditionalData is a JsonObject property that the grid reads before the item's own
/// properties; it holds the fields kept in the item's JSON columns.
/// </summary>
public static class AdditionalDataService
{
    public static IEnumerable<T> SetAdditionalData<T>(this IEnumerable<T> list)
    {
        foreach (var item in list)
            if (item != null) item.SetAdditionalData();
        return list;
    }

    /// <summary>
    /// Makes sure the item's AdditionalData exists and puts in it every key of the item's JSON
    /// columns (its properties named like a ColumnType member that hold JSON object text).
    /// </summary>
    public static void SetAdditionalData(this object item)
    {
        var dataProp = item.GetType().GetProperty("AdditionalData");
        if (dataProp == null) return;
        if (dataProp.GetValue(item) is not JsonObject data)
        {
            data = new JsonObject();
            dataProp.SetValue(item, data);
        }
        foreach (var prop in item.GetType().GetProperties())
        {
            if (!Enum.TryParse(prop.Name, false, out ColumnType _) || prop.GetValue(item) is not string text)
                continue;
            try
            {
                if (JsonNode.Parse(text) is not JsonObject json) continue;
                foreach (var field in json)
                    data[field.Key] = field.Value?.DeepClone();
            }
            catch (JsonException)
            {
            }
        }
    }

    /// <summary>
    /// Copies AdditionalData's keys onto the item's own writable properties of those names.
    /// </summary>
    public static void SetFromAdditionalData(this object item)
    {
        if (item.GetType().GetProperty("AdditionalData")?.GetValue(item) is not JsonObject data) return;
        var options = new JsonSerializerOptions { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString };
        foreach (var field in data)
        {
            var prop = item.GetType().GetProperty(field.Key);
            if (prop == null || !prop.CanWrite || prop.Name == "AdditionalData") continue;
            prop.SetValue(item, prop.PropertyType == typeof(string) && field.Value is JsonValue
                ? field.Value.ToString()
                : field.Value?.Deserialize(prop.PropertyType, options));
        }
    }
}
