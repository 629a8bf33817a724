namespace CalbeNex.StaticValueServices;

/// <summary>
/// App-wide switches for every ZennemexGrid: its tool bar and its Edit Columns popup.
/// </summary>
public static class ZennemexGridConfig
{
    public static bool HasGridTool { get; set; } = true;
    public static bool HasEditColumn { get; set; } = true;
}
