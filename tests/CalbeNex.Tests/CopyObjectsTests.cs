/*
 * Checks the two copy helpers between an edit model and a grid row. CopyTo merges properties
 * marked with JsonPropInfo into the JSON text of the column they name, keeping keys already in
 * that text. It also moves AdditionalData entries onto destination properties of the same name.
 * SetAdditionalData followed by SetFromAdditionalData carries a JSON field out through
 * AdditionalData and back onto its property.
 */
using System.Text.Json.Nodes;
using CalbeNex.Models;
using CalbeNex.Services;
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Services;

namespace CalbeNex.Tests;

public class CopyObjectsTests
{
    /// <summary>
    /// Source side: Color and Size both target the PrimaryInfo column, and AdditionalData holds a
    /// value for Qty, which this class lacks.
    /// </summary>
    class EditModel
    {
        public int Id { get; set; }
        [JsonPropInfo(ColumnType.PrimaryInfo)] public string Color { get; set; } = "";
        [JsonPropInfo(ColumnType.PrimaryInfo)] public int Size { get; set; }
        public JsonObject? AdditionalData { get; set; }
    }

    class Row : InputModelBase
    {
        public int Qty { get; set; }
        public JsonObject? AdditionalData { get; set; }
    }

    [Fact]
    public void CopyTo_WritesJsonPropertiesIntoTheirColumn_AndAdditionalDataOntoProperties()
    {
        // AdditionalData holds Qty as the text "12", yet the int Qty must end up as 12, so the
        // copy converts the value.
        var source = new EditModel { Id = 4, Color = "red", Size = 3, AdditionalData = new JsonObject { ["Qty"] = "12" } };
        var dest = new Row { PrimaryInfo = "{\"Old\":1}" };

        source.CopyTo(dest);

        Assert.Equal(4, dest.Id);
        Assert.Equal(12, dest.Qty);
        var primary = JsonNode.Parse(dest.PrimaryInfo)!.AsObject();
        Assert.Equal("red", (string?)primary["Color"]);
        Assert.Equal(3, (int?)primary["Size"]);
        Assert.Equal(1, (int?)primary["Old"]);
    }

    [Fact]
    public void SetAdditionalData_ThenSetFromAdditionalData_BringsJsonFieldsBackToProperties()
    {
        var row = new Row { PrimaryInfo = "{\"Qty\":7}" };
        new List<Row> { row }.SetAdditionalData();
        Assert.Equal(7, (int?)row.AdditionalData!["Qty"]);

        row.SetFromAdditionalData();
        Assert.Equal(7, row.Qty);
    }
}
