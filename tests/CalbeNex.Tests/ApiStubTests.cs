using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using ApiStub;
using CalbeNex.Grid;
using CalbeNex.Models;
using CalbeNex.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using ZennemexNetShared.Enumerators;
using ZennemexNetShared.Models;

namespace CalbeNex.Tests;

/// <summary>The backend stand-in hosted in-process, called through CalbeNex's HttpService.</summary>
// HttpService reads AppConfigService, which other tests of this collection set.
[Collection("CalbeNex static state")]
public class ApiStubTests : IAsyncLifetime
{
    WebApplication app = null!;
    HttpService http = null!;

    public async Task InitializeAsync()
    {
        // A new temporary folder per test keeps one test's database file and uploads away from the
        // next.
        var folder = Directory.CreateTempSubdirectory("apistubtests").FullName;
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Configuration["ApiStub:DatabasePath"] = Path.Combine(folder, "stub.db");
        builder.Configuration["ApiStub:UploadFolder"] = Path.Combine(folder, "Uploads");
        builder.Services.AddApiStub(builder.Configuration);
        app = builder.Build();
        app.MapApiStub();
        await app.StartAsync();
        // The test client's base address points at the test server, so relative paths such as
        // api/item/list reach the stub.
        http = new HttpService(app.GetTestClient(), new LoadingService(), new LocalStorageService(null!));
    }

    public async Task DisposeAsync() => await app.DisposeAsync();

    [Fact]
    public async Task ItemList_RunsTheGridsConditionAndOrder_AndPages()
    {
        var grid = new ZennemexGrid();
        // SetFilter turns each filtered column into an entry of grid.FilterList, and the condition
        // wraps each entry in parentheses, so two entries give "(first) and (second)".
        var color = new Column { Id = "color", Grid = grid, Property = "Color", PropertyInfo = new ColumnInfo(ColumnType.PrimaryInfo), _FilterWord = "RE" };
        var size = new Column { Id = "size", Grid = grid, Property = "Size", PropertyInfo = new ColumnInfo(ColumnType.PrimaryInfo, ColumnDataType.Decimal), _FilterWord = "3" };
        var price = new Column { Id = "price", Grid = grid, Property = "Price", PropertyInfo = new ColumnInfo(ColumnDataType.Decimal) };
        ColumnService.SetFilter(color);
        ColumnService.SetFilter(size);
        var param = new BindDataParam
        {
            Condition = string.Join(" and ", grid.FilterList.Values.Select(x => "(" + x + ")")),
            Order = ColumnService.GetActualPropertyName(price) + " desc"
        };

        // Without a page size the response holds every match, and at least three are needed so
        // that page 2 of size 2 has a row.
        var all = (await http.PostAsync<BindDataResponse<JsonObject>>("api/item/list", param)).Result!;
        Assert.True(all.Result!.Count >= 3);
        Assert.Equal(all.Result.Count, all.Total);
        foreach (var row in all.Result)
        {
            // PrimaryInfo comes back as a JSON string, so it is parsed again; the lowercase check
            // expects the RE filter to match whatever the case.
            var info = JsonNode.Parse((string)row["PrimaryInfo"]!)!;
            Assert.Contains("re", ((string)info["Color"]!).ToLower());
            Assert.Equal(3, (int)info["Size"]!);
        }
        var prices = all.Result.Select(x => (decimal)x["Price"]!).ToList();
        Assert.Equal(prices.OrderDescending(), prices);

        // Pages count from 1, so page 2 of size 2 must hold the third and fourth rows of the full
        // list, while Total still counts every match.
        param.PageSize = 2;
        param.PageNumber = 2;
        var page = (await http.PostAsync<BindDataResponse<JsonObject>>("api/item/list", param)).Result!;
        Assert.Equal(all.Total, page.Total);
        Assert.Equal(all.Result.Skip(2).Take(2).Select(x => (int)x["Id"]!), page.Result!.Select(x => (int)x["Id"]!));
    }

    [Fact]
    public async Task GetInfo_RefusesAForeignOrMissingToken()
    {
        var login = await http.PostAsync<UserAuthInfo>("api/account/login", new { UserName = "admin", Password = "admin" });
        Assert.False(login.IsError);

        // With no Authorization header the call is expected to fail, with the status surfaced as
        // ErrorCode 401.
        var none = await http.PostAsync<UserAuthInfo>("api/account/getinfo/admin");
        Assert.Equal("401", none.ErrorCode);

        // The header goes on HttpService's own client, so it stays on every later request of this
        // test.
        http.http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", login.Result!.Token);
        Assert.Equal("admin", (await http.PostAsync<UserAuthInfo>("api/account/getinfo/admin")).Result!.UserName);
        Assert.Equal("401", (await http.PostAsync<UserAuthInfo>("api/account/getinfo/someoneelse")).ErrorCode);
    }

    [Fact]
    public async Task UploadFiles_StoresTheFile_AndServesItUnderUploads()
    {
        using var content = new MultipartFormDataContent();
        content.Add(new StringContent("hello"), "\"files\"", "note.txt");

        // The stored name keeps the .txt extension, and the file is fetched back at answer.Path
        // plus that name.
        var answer = (await http.PostAsync<FileUploadResult>("api/upload/uploadfiles", content)).Result!;

        var stored = Assert.Single(answer.Result!);
        Assert.True(stored.Uploaded);
        Assert.Equal("note.txt", stored.FileName);
        Assert.EndsWith(".txt", stored.StoredFileName);
        Assert.Equal("hello", await http.http.GetStringAsync(answer.Path + stored.StoredFileName));
    }
}
