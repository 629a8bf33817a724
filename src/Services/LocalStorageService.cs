/*
 * Reads and writes browser localStorage through JS interop, storing every value as text. The JSON
 * overloads serialize to a string and forward to the string setter. GetItemAsync<T> parses the
 * stored text back into T, and returns null when the key is missing.
 */
using Microsoft.JSInterop;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalbeNex.Services;

public class LocalStorageService
{
    private IJSRuntime jSRuntime;

    public LocalStorageService(IJSRuntime jSRuntime)
    {
        this.jSRuntime = jSRuntime;
    }

    public async Task SetItemAsync(string key, JsonObject value)
    {
        // JSON values are serialized to text before storing, so reading them back needs
        // GetItemAsync<T>, which parses the stored text.
        await SetItemAsync(key, JsonSerializer.Serialize(value));
    }

    /// <summary>
    /// JsonObject and JsonArray derive from JsonNode, so the more specific overloads are picked
    /// when the static type matches; all three produce the same stored text.
    /// </summary>
    public async Task SetItemAsync(string key, JsonNode value)
    {
        await SetItemAsync(key, JsonSerializer.Serialize(value));
    }

    public async Task SetItemAsync(string key, JsonArray value)
    {
        await SetItemAsync(key, JsonSerializer.Serialize(value));
    }

    public async Task SetItemAsync(string key, string value)
    {
        await jSRuntime.InvokeVoidAsync("localStorage.setItem", key, value);
    }

    public async Task<string?> GetItemAsync(string key)
    {
        // localStorage.getItem gives null for an absent key, which arrives here as null.
        return await jSRuntime.InvokeAsync<string?>("localStorage.getItem", key);
    }

    public async Task<T?> GetItemAsync<T>(string key) where T : class
    {
        var value = await jSRuntime.InvokeAsync<string?>("localStorage.getItem", key);
        // Stored text that is not valid JSON for T makes Deserialize throw JsonException.
        return value is null ? null : JsonSerializer.Deserialize<T>(value);
    }

    public async Task RemoveItemAsync(string key)
    {
        // removeItem returns undefined, which is read as a null string and discarded.
        await jSRuntime.InvokeAsync<string?>("localStorage.removeItem", key);
    }
}
