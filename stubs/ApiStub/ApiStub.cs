// Stands in for the app's backend server: the API that CalbeNex's HttpService calls (sign-in,
// user info, uploads, the item grid and its save, param types), answered from StubStore.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using ZennemexNetShared.Models;

namespace ApiStub;

public class LoginParam
{
    public string UserName { get; set; } = "";
    public string Password { get; set; } = "";
}

/// <summary>Same JSON shape as CalbeNex's FileUploadResult.</summary>
public class UploadAnswer
{
    public string? Path { get; set; }
    public List<UploadResult>? Result { get; set; }
}

public record ParamType(long Id, long ParentId, string Name);

public static class ApiStubExtensions
{
    /// <summary>
    /// Settings section "ApiStub": DatabasePath and UploadFolder, each a fresh temp place when unset.
    /// </summary>
    public static IServiceCollection AddApiStub(this IServiceCollection services, IConfiguration configuration)
    {
        var section = configuration.GetSection("ApiStub");
        var databasePath = section["DatabasePath"];
        if (string.IsNullOrEmpty(databasePath))
            databasePath = Path.Combine(Directory.CreateTempSubdirectory("apistub").FullName, "apistub.db");
        var uploadFolder = section["UploadFolder"];
        if (string.IsNullOrEmpty(uploadFolder))
            uploadFolder = Directory.CreateTempSubdirectory("apistub-uploads").FullName;
        return services.AddSingleton(new StubStore(databasePath, uploadFolder));
    }

    public static WebApplication MapApiStub(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<StubStore>();
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(store.UploadFolder),
            RequestPath = "/Uploads",
            ServeUnknownFileTypes = true
        });

        app.MapPost("api/account/login", (LoginParam param) =>
        {
            using var connection = store.Open();
            var hash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(param.Password)));
            var found = StubStore.Scalar(connection, "SELECT COUNT(*) FROM Users WHERE UserName = @user AND PasswordHash = @hash",
                ("@user", param.UserName), ("@hash", hash));
            if (found == 0)
                return new ServerResponse<UserAuthInfo> { IsError = true, ErrorMessage = "Wrong user name or password." };
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            store.Tokens[token] = param.UserName;
            return new ServerResponse<UserAuthInfo> { Result = new UserAuthInfo { Token = token, UserName = param.UserName } };
        });

        app.MapPost("api/account/getinfo/{userName}", (string userName, HttpRequest request) =>
        {
            var header = request.Headers.Authorization.ToString();
            var token = header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : "";
            if (!store.Tokens.TryGetValue(token, out var owner) || owner != userName)
                return Results.Unauthorized();
            return Results.Json(new ServerResponse<UserAuthInfo> { Result = new UserAuthInfo { Token = token, UserName = owner } });
        });

        app.MapPost("api/upload/uploadfiles", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var results = new List<UploadResult>();
            foreach (var file in form.Files.GetFiles("files"))
            {
                await using var stream = file.OpenReadStream();
                results.Add(await store.SaveUploadAsync(file.FileName, stream));
            }
            return Uploaded(results);
        });

        app.MapPost("api/upload/uploadcamerapicture", async (CameraImageUploadParam param) =>
            Uploaded([await store.SaveUploadAsync(param.FileName, new MemoryStream(param.ImageArray))]));

        app.MapPost("api/item/list", (BindDataParam param) =>
        {
            // Condition and Order are SQL made by the grid, run as they are.
            var where = string.IsNullOrWhiteSpace(param.Condition) ? "" : " WHERE " + param.Condition;
            var sql = "SELECT * FROM Item" + where + " ORDER BY " + (string.IsNullOrWhiteSpace(param.Order) ? "Id" : param.Order);
            if (param.PageSize > 0)
                sql += " LIMIT @size OFFSET @offset";
            try
            {
                using var connection = store.Open();
                var rows = StubStore.ReadRows(StubStore.Command(connection, sql,
                    ("@size", param.PageSize), ("@offset", (Math.Max(param.PageNumber, 1) - 1) * param.PageSize)));
                var total = StubStore.Scalar(connection, "SELECT COUNT(*) FROM Item" + where);
                return new ServerResponse<BindDataResponse<JsonObject>> { Result = new() { Result = rows, Total = (int)total } };
            }
            catch (SqliteException ex)
            {
                return new ServerResponse<BindDataResponse<JsonObject>> { IsError = true, ErrorMessage = ex.Message };
            }
        });

        app.MapPost("api/item/save", (JsonObject item) =>
        {
            using var connection = store.Open();
            var columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var reader = StubStore.Command(connection, "SELECT name, type FROM pragma_table_info('Item')").ExecuteReader())
                while (reader.Read())
                    columns[reader.GetString(0)] = reader.GetString(1);

            var id = item.FirstOrDefault(x => x.Key.Equals("Id", StringComparison.OrdinalIgnoreCase)).Value?.GetValue<long>() ?? 0;
            var values = item.Where(x => columns.ContainsKey(x.Key) && !x.Key.Equals("Id", StringComparison.OrdinalIgnoreCase))
                .Select((x, i) => (Column: columns.Keys.First(c => c.Equals(x.Key, StringComparison.OrdinalIgnoreCase)),
                    Name: "@p" + i, Value: StubStore.ToDbValue(x.Value, columns[x.Key])))
                .ToList();
            var parameters = values.Select(x => (x.Name, x.Value)).Append(("@id", (object?)id)).ToArray();
            try
            {
                if (id == 0)
                {
                    StubStore.Command(connection, $"INSERT INTO Item ({string.Join(", ", values.Select(x => x.Column))}) " +
                        $"VALUES ({string.Join(", ", values.Select(x => x.Name))})", parameters).ExecuteNonQuery();
                    id = StubStore.Scalar(connection, "SELECT last_insert_rowid()");
                }
                else if (values.Count > 0)
                {
                    StubStore.Command(connection, "UPDATE Item SET " + string.Join(", ", values.Select(x => x.Column + " = " + x.Name)) +
                        " WHERE Id = @id", parameters).ExecuteNonQuery();
                }
                var saved = StubStore.ReadRows(StubStore.Command(connection, "SELECT * FROM Item WHERE Id = @id", ("@id", id)));
                return new ServerResponse<JsonObject> { Result = saved.FirstOrDefault(), IsError = saved.Count == 0, ErrorMessage = saved.Count == 0 ? "No item " + id : "" };
            }
            catch (SqliteException ex)
            {
                return new ServerResponse<JsonObject> { IsError = true, ErrorMessage = ex.Message };
            }
        });

        app.MapGet("api/paramtype/list", (HttpRequest request) =>
        {
            // HttpService.GetAsync sends its parameter object as JSON after "?".
            var query = Uri.UnescapeDataString(request.QueryString.Value?.TrimStart('?') ?? "");
            var filter = query.StartsWith('{') ? JsonNode.Parse(query, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) : null;
            var parentId = filter?["ParentId"]?.ToString();
            using var connection = store.Open();
            var command = StubStore.Command(connection, "SELECT Id, ParentId, Name FROM ParamType" +
                (parentId == null ? "" : " WHERE ParentId = @parent") + " ORDER BY Id", ("@parent", parentId));
            var list = new List<ParamType>();
            using var reader = command.ExecuteReader();
            while (reader.Read())
                list.Add(new ParamType(reader.GetInt64(0), reader.GetInt64(1), reader.GetString(2)));
            return new ServerResponse<List<ParamType>> { Result = list };
        });

        return app;
    }

    private static ServerResponse<UploadAnswer> Uploaded(List<UploadResult> results)
        => new() { Result = new UploadAnswer { Path = "Uploads/", Result = results } };
}
