/*
 * Holds the grid and save endpoint paths; empty skips that request.
 */
namespace CalbeNex.Form;

public class ZennemexFormData
{
    public string GridApi { get; set; } = "";
    public string SaveApi { get; set; } = "";
}
