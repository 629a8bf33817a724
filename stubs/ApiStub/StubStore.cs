// Stands in for the app's backend storage: a SQLite database seeded from seed.sql, the upload
// folder, and the sign-in tokens the stub has issued.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;
using ZennemexNetShared.Models;

namespace ApiStub;

public class StubStore
{
    public string DatabasePath { get; }
    public string UploadFolder { get; }

    /// <summary>Issued token → the user it was issued to.</summary>
    public ConcurrentDictionary<string, string> Tokens { get; } = new();

    public StubStore(string databasePath, string uploadFolder)
    {
        DatabasePath = databasePath;
        UploadFolder = uploadFolder;
        Directory.CreateDirectory(UploadFolder);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DatabasePath))!);

        using var connection = Open();
        if (Scalar(connection, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'Item'") == 0)
        {
            using var seed = new StreamReader(typeof(StubStore).Assembly.GetManifestResourceStream("seed.sql")!);
            Command(connection, seed.ReadToEnd()).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// An open connection that knows MySQL's collation name, so the grid's filters run as they are.
    /// </summary>
    public SqliteConnection Open()
    {
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabasePath }.ToString());
        connection.Open();
        connection.CreateCollation("utf8mb4_0900_ai_ci", (a, b) =>
            CultureInfo.InvariantCulture.CompareInfo.Compare(a, b, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace));
        return connection;
    }

    public static SqliteCommand Command(SqliteConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }

    public static long Scalar(SqliteConnection connection, string sql, params (string Name, object? Value)[] parameters)
        => Convert.ToInt64(Command(connection, sql, parameters).ExecuteScalar());

    /// <summary>
    /// The rows of a query as JSON objects keyed by column name, each value by its declared type.
    /// </summary>
    public static List<JsonObject> ReadRows(SqliteCommand command)
    {
        var rows = new List<JsonObject>();
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var row = new JsonObject();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetDataTypeName(i).ToUpperInvariant() switch
                {
                    "BOOLEAN" => JsonValue.Create(reader.GetInt64(i) != 0),
                    "DATETIME" => JsonValue.Create(reader.GetDateTime(i).ToString("yyyy-MM-ddTHH:mm:ss")),
                    "DECIMAL" => JsonValue.Create(reader.GetDecimal(i)),
                    "INTEGER" => JsonValue.Create(reader.GetInt64(i)),
                    _ => JsonValue.Create(reader.GetString(i))
                };
            }
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>
    /// A JSON value as the database stores it for a column of the given declared type.
    /// </summary>
    public static object? ToDbValue(JsonNode? node, string declaredType)
    {
        switch (node?.GetValueKind())
        {
            case null:
            case JsonValueKind.Null:
                return null;
            case JsonValueKind.Object:
            case JsonValueKind.Array:
                return node.ToJsonString();
            case JsonValueKind.True:
                return 1;
            case JsonValueKind.False:
                return 0;
            case JsonValueKind.Number:
                return node.AsValue().TryGetValue<long>(out var whole) ? whole : node.GetValue<double>();
            default:
                var text = node.GetValue<string>();
                if (declaredType.Equals("DATETIME", StringComparison.OrdinalIgnoreCase)
                    && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date))
                    return date.ToString("yyyy-MM-dd HH:mm:ss");
                return text;
        }
    }

    /// <summary>
    /// Writes the file under a new unique name with the same extension.
    /// </summary>
    public async Task<UploadResult> SaveUploadAsync(string fileName, Stream content)
    {
        var storedName = Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
        await using (var target = File.Create(Path.Combine(UploadFolder, storedName)))
            await content.CopyToAsync(target);
        return new UploadResult { FileName = Path.GetFileName(fileName), StoredFileName = storedName, Uploaded = true };
    }
}
