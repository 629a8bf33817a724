/*
 * Wraps HttpClient calls that exchange ServerResponse JSON envelopes with the server. Before each
 * request it shows a loading indicator and attaches a bearer token read from local storage. The
 * POST methods pass the response through DoPostWork, which hides the indicator. On a non-success
 * status DoPostWork replaces the body with a substitute payload, so the caller gets a
 * ServerResponse instead of an exception. The GET methods let a non-success status throw, and they
 * hide the indicator in a finally block.
 */
using System.Net;
using System.Text.Json;
using ZennemexNetShared.Models;
using ZennemexNetShared.Services;

namespace CalbeNex.Services;

public class HttpService
{
    /// <summary>
    /// DoPreWorkAsync overwrites the default Authorization header on this client, so the header
    /// stays in place for later requests made through the same client.
    /// </summary>
    public readonly HttpClient http;
    private readonly LoadingService loadingService;

    private readonly LocalStorageService localStorage;

    public HttpService(HttpClient http, LoadingService loadingService, LocalStorageService localStorage)
    {
        this.loadingService = loadingService;
        this.localStorage = localStorage;
        this.http = http;
    }

    public async Task<ServerResponse<T>> PostAsync<T>(string Api, object? Param = null, bool ShowLoading = true) where T : class
    {
        await DoPreWorkAsync(ShowLoading);
        // The one-millisecond delay yields once after the indicator is shown, so the UI can render
        // it before the request starts.
        await Task.Delay(1);
        HttpResponseMessage Response;
        try
        {
            // If sending throws, DoPostWork never runs, so the indicator is hidden here before the
            // exception is rethrown.
            Response = await http.PostAsJsonAsync(Api, Param);
        }
        catch
        {
            if (ShowLoading)
                loadingService.Hide();
            throw;
        }
        // A true result means a success status, and the body is read as JSON. Otherwise the
        // substitute error text is parsed. A null result becomes an empty ServerResponse.
        if( DoPostWork(ref Response,ShowLoading) )
            return await Response.Content.ReadFromJsonAsync<ServerResponse<T>>() ?? new ServerResponse<T>();
        else
            return JsonSerializer.Deserialize<ServerResponse<T>>(await Response.Content.ReadAsStringAsync() ?? "{}") ?? new ServerResponse<T>();
    }
    /// <summary>
    /// Like the generic overload, a failure here returns the substituted error payload.
    /// </summary>
    public async Task<ServerResponse<string>> PostAsync(string Api, object? Param = null, bool ShowLoading = true)
    {
        await DoPreWorkAsync(ShowLoading);
        await Task.Delay(1);
        HttpResponseMessage Response;
        try
        {
            Response = await http.PostAsJsonAsync(Api, Param);
        }
        catch
        {
            if (ShowLoading)
                loadingService.Hide();
            throw;
        }
        if( DoPostWork(ref Response,ShowLoading) )
            return await Response.Content.ReadFromJsonAsync<ServerResponse<string>>() ?? new ServerResponse<string>();
        else
            return JsonSerializer.Deserialize<ServerResponse<string>>(await Response.Content.ReadAsStringAsync() ?? "{}") ?? new ServerResponse<string>();
    }
    /// <summary>
    /// Sends already prepared multipart content as it is, instead of serializing a parameter to
    /// JSON. The error handling matches the other POST methods.
    /// </summary>
    public async Task<ServerResponse<T>> PostAsync<T>(string Api, MultipartFormDataContent Param, bool ShowLoading = true) where T : class
    {
        await DoPreWorkAsync(ShowLoading);
        await Task.Delay(1);
        HttpResponseMessage Response;
        try
        {
            Response = await http.PostAsync(Api, Param);
        }
        catch
        {
            if (ShowLoading)
                loadingService.Hide();
            throw;
        }
        if( DoPostWork(ref Response,ShowLoading) )
            return await Response.Content.ReadFromJsonAsync<ServerResponse<T>>() ?? new ServerResponse<T>();
        else
            return JsonSerializer.Deserialize<ServerResponse<T>>(await Response.Content.ReadAsStringAsync() ?? "{}") ?? new ServerResponse<T>();
    }
    /// <summary>
    /// The parameter object is appended as URL-encoded JSON after "?". A non-success status throws
    /// from GetFromJsonAsync; the loading indicator is hidden either way.
    /// </summary>
    public async Task<ServerResponse<T>> GetAsync<T>(string Api, object? Param = null, bool ShowLoading = true) where T : class
    {
        await DoPreWorkAsync(ShowLoading);
        var mparam = "";
        // Example: Param new { id = 5 } becomes "?%7B%22id%22%3A5%7D", the whole JSON as a single
        // query string with no key name. An Api that already contains "?" gets a second one.
        if (Param != null)
            mparam = "?" + Uri.EscapeDataString(JsonSerializer.Serialize(Param));

        try
        {
            var Response = await http.GetFromJsonAsync<ServerResponse<T>>(Api + mparam);
            // A JSON null body deserializes to null, which is replaced by an empty response.
            Response ??= new ServerResponse<T>();
            return Response;
        }
        finally
        {
            if (ShowLoading)
                loadingService.Hide();
        }
    }
    public async Task<ServerResponse<string>> GetAsync(string Api, object? Param = null, bool ShowLoading = true)
    {
        await DoPreWorkAsync(ShowLoading);
        var mparam = "";
        if (Param != null)
            mparam = "?" + Uri.EscapeDataString(JsonSerializer.Serialize(Param));

        try
        {
            var Response = await http.GetFromJsonAsync<ServerResponse<string>>(Api + mparam);
            Response ??= new ServerResponse<string>();
            return Response;
        }
        finally
        {
            if (ShowLoading)
                loadingService.Hide();
        }
    }

        /// <summary>
        /// Returns the raw body text with no envelope parsing; a non-success status throws from
        /// GetStringAsync.
        /// </summary>
        public async Task<string> GetAnyAsync(string Api, object? Param = null, bool ShowLoading = true)
    {
        await DoPreWorkAsync(ShowLoading);
        var mparam = "";
        if (Param != null)
            mparam = "?" + Uri.EscapeDataString(JsonSerializer.Serialize(Param));

        try
        {
            return await http.GetStringAsync(Api + mparam)??"";
        }
        finally
        {
            if (ShowLoading)
                loadingService.Hide();
        }
    }

    /// <summary>
    /// Runs before every request. When AppConfigService.IsTempAuth is set it uses the temporary
    /// config's token key, and otherwise the normal one. The key names the localStorage entry that
    /// holds the token. If the key is empty or the entry is missing, the Authorization header set
    /// by an earlier call stays unchanged.
    /// </summary>
    private async Task DoPreWorkAsync(bool ShowLoading)
    {
        if (ShowLoading)
            loadingService.Show();
        
        var TokenName = AppConfigService.IsTempAuth ?  AppConfigService.TempAppConfig.AuthToken : AppConfigService.AuthConfig.AuthToken;
        if (TokenName is not null && TokenName.Length > 0)
        {
            var token = await localStorage.GetItemAsync(TokenName);
            if (token is not null)
                http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("bearer", token);
        }
    }

    /// <summary>
    /// Returns true for a success status. Otherwise it swaps in a JSON body and sets the status to
    /// 200, so the caller can parse a ServerResponse. The indicator is hidden in every case through
    /// finally.
    /// </summary>
    private bool DoPostWork(ref HttpResponseMessage response, bool ShowLoading = true)
    {
        var retVal = true;
        try
        {
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                retVal = false;
                // Unauthorized is reported only through ErrorCode "401"; IsError and ErrorMessage
                // are not set.
                response.Content = new StringContent(JsonSerializer.Serialize(new ServerResponse { ErrorCode = "401" }));
                response.StatusCode = HttpStatusCode.OK;
            }
            else
            {
                retVal = false;
                // Any other failure, for example a 500, gives IsError true and the message from
                // ExceptionHandler.GetMessage.
                response.Content = new StringContent(JsonSerializer.Serialize(new ServerResponse { IsError = true, ErrorMessage = ExceptionHandler.GetMessage(ex) }));
                response.StatusCode = HttpStatusCode.OK;
            }
        }
        finally
        {
            if (ShowLoading)
                loadingService.Hide();
        }
        return retVal;
    }
}
