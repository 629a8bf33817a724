/*
 * Carries two integer ids and seven text fields that are meant to hold JSON.
 */
namespace CalbeNex.Models;

public class InputModelBase
{
    public int Id { get; set; }
    public int ParamTypeId { get; set; }
    /// <summary>
    /// Each text field starts as the empty JSON object text "{}" rather than null, so it can be
    /// parsed without a null check.
    /// </summary>
    public string RefIdInfo { get; set; } = "{}";
    public string RefDateInfo { get; set; } = "{}";
    public string PrimaryInfo { get; set; } = "{}";
    public string SecondaryInfo { get; set; } = "{}";
    public string ExtraInfo { get; set; } = "{}";
    public string OtherInfo { get; set; } = "{}";
    public string LogInfo { get; set; } = "{}";
}
