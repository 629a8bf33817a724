/*
 * Tests the shared services and small components under bUnit, with a fake HTTP handler standing in
 * for the server. Covered are the loader counter, notifications, HttpService's bearer token and
 * error answers, and the layout's login and logout flow through AuthService. Local storage over JS
 * interop, data source cloning, back-button events, HTML rendering and the example JS module
 * follow. Several services keep static state, which Dispose resets. The xUnit collection keeps
 * these tests from running alongside others that touch that state.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using CalbeNex.Grid;
using CalbeNex.Loader;
using CalbeNex.Notification;
using CalbeNex.Services;
using CalbeNex.StaticValueServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ZennemexNetShared.Models;

namespace CalbeNex.Tests;

/// <summary>The server behind HttpClient: records each request and answers through Answer.</summary>
public class FakeServer : HttpMessageHandler
{
    /// <summary>
    /// Filled from handler calls, which may come from other threads, so writes and the Requests
    /// copy both take the lock.
    /// </summary>
    readonly List<(string Path, string Body, string? Auth)> log = new();
    /// <summary>
    /// By default every request gets OK with an empty ServerResponse; tests replace this to choose
    /// a status or body by path.
    /// </summary>
    public Func<string, HttpResponseMessage> Answer = _ => Json(new ServerResponse());
    public List<(string Path, string Body, string? Auth)> Requests { get { lock (log) return log.ToList(); } }
    public static HttpResponseMessage Json(object o) => new(HttpStatusCode.OK) { Content = JsonContent.Create(o) };
    public HttpClient Client() => new(this) { BaseAddress = new Uri("http://x/") };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage r, CancellationToken c)
    {
        // The leading slash is trimmed, so logged paths read as the client wrote them, e.g.
        // "api/x".
        var path = r.RequestUri!.AbsolutePath.TrimStart('/');
        var body = r.Content == null ? "" : await r.Content.ReadAsStringAsync(c);
        // The Authorization header is kept as text, e.g. "bearer abc", or null when the request
        // has none.
        lock (log) log.Add((path, body, r.Headers.Authorization?.ToString()));
        return Answer(path);
    }
}

public class WebPlatform : IPlatformService { public string PlatformName => "WEB"; }

/// <summary>What the host app registers for the forms, the layout and the services.</summary>
public static class TestHost
{
    /// <summary>
    /// Registers the services as singletons over one FakeServer client and returns that server, so
    /// a test can set answers and read requests.
    /// </summary>
    public static FakeServer AddCalbeNex(this BunitContext ctx)
    {
        var server = new FakeServer();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton(server.Client());
        ctx.Services.AddSingleton<LoadingService>();
        ctx.Services.AddSingleton<LocalStorageService>();
        ctx.Services.AddSingleton<HttpService>();
        ctx.Services.AddSingleton<ModalDialogService>();
        ctx.Services.AddSingleton<NotificationService>();
        ctx.Services.AddSingleton<IPlatformService, WebPlatform>();
        return server;
    }
}

[Collection("CalbeNex static state")]
public class ServiceTests : BunitContext
{
    readonly FakeServer server;
    public ServiceTests() => server = this.AddCalbeNex();

    protected override void Dispose(bool disposing)
    {
        // These values are static, so they are restored after each test for the next one.
        AppConfigService.AuthConfig = new AuthConfig();
        AppConfigService.IsTempAuth = false;
        AuthService.IsAuth = false;
        AuthService.UserInfo = new UserAuthInfo();
        ZennemexBlazorStaticValueService.jRuntime = null!;
        base.Dispose(disposing);
    }

    HttpService Http() => Services.GetRequiredService<HttpService>();
    /// <summary>
    /// An OK answer whose result is a user with the given name.
    /// </summary>
    static HttpResponseMessage User(string name) => FakeServer.Json(new ServerResponse<UserAuthInfo> { Result = new() { UserName = name } });

    /// <summary>
    /// Records, in order, the callbacks the layout and AuthService make.
    /// </summary>
    class App : IApplicationService
    {
        public List<string> Calls = new();
        public Task BindParamTypesAsync() { Calls.Add("types"); return Task.CompletedTask; }
        public Task BindAuthParamsAsync(bool isreload) { Calls.Add("auth"); return Task.CompletedTask; }
        public void OnLogOut() => Calls.Add("logout");
    }

    /// <summary>
    /// A bare subclass, so MainLayoutBase's own logic can be rendered.
    /// </summary>
    class Layout : MainLayoutBase { }

    [Fact]
    public void J22_Loader_SpinsWhileShowsOutnumberHides()
    {
        var loading = Services.GetRequiredService<LoadingService>();
        var cut = Render<ZennemexLoader>();
        bool Spinning() => cut.FindAll(".spinner-border").Count == 1 && cut.FindAll(".fixed-overlay").Count == 1;

        // Two shows and one hide leave the count at one, so the spinner and overlay stay.
        loading.Show(); loading.Show(); loading.Hide();
        cut.WaitForAssertion(() => Assert.True(Spinning()));
        loading.Hide();
        // Back at zero, the loader renders nothing.
        cut.WaitForAssertion(() => Assert.Empty(cut.Markup.Trim()));
        loading.Hide(); loading.Show();   // an extra hide does not swallow the next show
        cut.WaitForAssertion(() => Assert.True(Spinning()));
    }

    [Fact]
    public async Task J23_Notification_ShowsEachKindInItsColour_ClosesOnX_AndHidesAfterFiveSeconds()
    {
        var notes = Services.GetRequiredService<NotificationService>();
        var cut = Render<ZennemexNotification>();
        foreach (var (show, css) in new (Action<string>, string)[] { (notes.ShowMessage, "bg-success"), (notes.ShowError, "bg-danger"), (notes.ShowWarning, "bg-warning") })
        {
            await cut.InvokeAsync(() => show("Hi " + css));
            // Each kind must render its text inside an element carrying its colour class.
            Assert.Equal("Hi " + css, cut.Find("." + css).TextContent.Trim());
        }
        // Clicking the close icon's parent clears the markup at once.
        await cut.InvokeAsync(() => cut.Find(".fa-times").ParentElement!.Click());
        Assert.Empty(cut.Markup.Trim());

        await cut.InvokeAsync(() => notes.ShowMessage("later"));
        Assert.Contains("later", cut.Markup);
        // With no click, the message must disappear within eight seconds.
        cut.WaitForAssertion(() => Assert.Empty(cut.Markup.Trim()), TimeSpan.FromSeconds(8));
    }

    [Fact]
    public async Task J24_HttpService_PostsJsonWithTheStoredBearerToken_ShowingTheLoaderMeanwhile()
    {
        // AuthToken names the local storage key; the value stored under "tk" is the token that
        // gets sent.
        AppConfigService.AuthConfig = new AuthConfig { AuthToken = "tk" };
        JSInterop.Setup<string?>("localStorage.getItem", "tk").SetResult("abc");
        var loading = Services.GetRequiredService<LoadingService>();
        int shows = 0, hides = 0;
        loading.OnShow += () => shows++;
        loading.OnHide += () => hides++;
        server.Answer = _ => User("Ann");

        // The anonymous object is serialized with camel-case names, giving {"a":1}.
        var res = await Http().PostAsync<UserAuthInfo>("api/x", new { A = 1 });

        Assert.Equal("Ann", res.Result!.UserName);
        Assert.Equal(("api/x", "{\"a\":1}", "bearer abc"), Assert.Single(server.Requests));
        // One show and one hide for the whole request.
        Assert.Equal((1, 1), (shows, hides));
    }

    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, "401", false)]
    [InlineData(HttpStatusCode.InternalServerError, "", true)]
    public async Task HttpService_FailedStatusBecomesAnErrorAnswer(HttpStatusCode status, string code, bool isError)
    {
        // Every answer has this status and no body.
        server.Answer = _ => new HttpResponseMessage(status);
        // the generic, the plain and the upload POST alike
        foreach (ServerResponse res in new ServerResponse[] { await Http().PostAsync<UserAuthInfo>("api/x"), await Http().PostAsync("api/x"),
                     await Http().PostAsync<UserAuthInfo>("api/x", new MultipartFormDataContent()) })
        {
            // 401 comes back as ErrorCode "401" without IsError, while 500 sets IsError and puts
            // the status into ErrorMessage.
            Assert.Equal((code, isError), (res.ErrorCode, res.IsError));
            if (isError) Assert.Contains("500", res.ErrorMessage);
        }
    }

    [Fact]
    public async Task HttpService_AFailedGetOrAPostWithoutAnswer_StillHidesTheLoader()
    {
        var loading = Services.GetRequiredService<LoadingService>();
        int shows = 0, hides = 0;
        loading.OnShow += () => shows++;
        loading.OnHide += () => hides++;
        // The gets throw on a failed status, unlike the posts, which turn it into an answer.
        server.Answer = _ => new HttpResponseMessage(HttpStatusCode.Unauthorized);
        await Assert.ThrowsAsync<HttpRequestException>(() => Http().GetAsync<UserAuthInfo>("api/x"));
        await Assert.ThrowsAsync<HttpRequestException>(() => Http().GetAsync("api/x"));
        await Assert.ThrowsAsync<HttpRequestException>(() => Http().GetAnyAsync("api/x"));
        // Throwing from the handler makes each post fail as if no answer came.
        server.Answer = _ => throw new HttpRequestException("offline");
        await Assert.ThrowsAsync<HttpRequestException>(() => Http().PostAsync<UserAuthInfo>("api/x"));
        await Assert.ThrowsAsync<HttpRequestException>(() => Http().PostAsync("api/x"));
        await Assert.ThrowsAsync<HttpRequestException>(() => Http().PostAsync<UserAuthInfo>("api/x", new MultipartFormDataContent()));
        // Six calls give six shows and six hides, so the loader is hidden even when a call throws.
        Assert.Equal((6, 6), (shows, hides));
    }

    [Theory]
    [InlineData(true, "tk", "bearer tmp")]
    [InlineData(false, "", null)]
    public async Task HttpService_TakesTheTokenFromTheActiveConfigsKey(bool tempAuth, string key, string? auth)
    {
        AppConfigService.AuthConfig = new AuthConfig { AuthToken = key };
        // With IsTempAuth set, the token must come from TempAppConfig's key rather than
        // AuthConfig's; in the second case no Authorization header is sent.
        AppConfigService.IsTempAuth = tempAuth;
        JSInterop.Setup<string?>("localStorage.getItem", AppConfigService.TempAppConfig.AuthToken).SetResult("tmp");
        // The AuthConfig key answers "wrong", so the first case fails if that key were read.
        JSInterop.Setup<string?>("localStorage.getItem", key).SetResult("wrong");

        await Http().PostAsync<UserAuthInfo>("api/x");
        Assert.Equal(auth, server.Requests.Single().Auth);
    }

    [Fact]
    public async Task J25_Layout_SendsToLoginWithoutSession_LoginLoadsTheUserAndGoesHome_LogoutClears()
    {
        AppConfigService.AuthConfig = new AuthConfig { AuthToken = "tk" };
        var app = new App();
        Services.AddSingleton<IApplicationService>(app);
        Services.AddSingleton<AuthService>();
        var nav = Services.GetRequiredService<NavigationManager>();

        var cut = Render<Layout>();
        // Without a session the layout calls the type and auth callbacks, in that order, and sends
        // the browser to /login.
        Assert.Equal("http://localhost/login", nav.Uri);
        Assert.Equal(["types", "auth"], app.Calls);

        JSInterop.Setup<string?>("localStorage.getItem", "tk").SetResult("T");
        // tk-ui holds the stored user name used in the getinfo path.
        JSInterop.Setup<string?>("localStorage.getItem", "tk-ui").SetResult("ann");
        server.Answer = _ => User("Ann");
        var auth = Services.GetRequiredService<AuthService>();
        // Login stores the token under the config key, fetches the user by name, runs both app
        // callbacks again and goes home.
        await cut.InvokeAsync(() => auth.LoginAsync(new UserAuthInfo { Token = "T", UserName = "ann" }));

        Assert.Contains(JSInterop.Invocations["localStorage.setItem"], i => i.Arguments.SequenceEqual(["tk", "T"]));
        Assert.Equal("api/account/getinfo/ann", server.Requests.Last().Path);
        Assert.True(AuthService.IsAuth);
        Assert.Equal("Ann", AuthService.UserInfo.UserName);
        Assert.Equal(["types", "auth", "types", "auth"], app.Calls);
        Assert.Equal("http://localhost/", nav.Uri);

        // Logout removes the token key, resets the static user, calls OnLogOut and returns to
        // /login.
        await cut.InvokeAsync(auth.SetLogoutAsync);
        Assert.Equal("tk", JSInterop.VerifyInvoke("localStorage.removeItem").Arguments[0]);
        Assert.False(AuthService.IsAuth);
        Assert.Equal("", AuthService.UserInfo.UserName);
        Assert.Equal("logout", app.Calls.Last());
        Assert.Equal("http://localhost/login", nav.Uri);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task GetUserInfo_WithoutStoredTokenOrWithAnErrorAnswer_LeavesTheUserSignedOut(bool hasToken)
    {
        AppConfigService.AuthConfig = new AuthConfig { AuthToken = "tk" };
        AuthService.IsAuth = true;
        AuthService.UserInfo = new UserAuthInfo { UserName = "old" };
        if (hasToken)
        {
            JSInterop.Setup<string?>("localStorage.getItem", "tk").SetResult("T");
            // The stored name is quoted here, yet the request path ends in ann, so the quotes are
            // stripped before use.
            JSInterop.Setup<string?>("localStorage.getItem", "tk-ui").SetResult("'ann'");
        }
        server.Answer = _ => new HttpResponseMessage(HttpStatusCode.InternalServerError);

        // Without a token no request is made and the old name stays; with a token the 500 answer
        // clears the user. IsAuth ends false in both cases.
        await new AuthService(Services.GetRequiredService<LocalStorageService>(), Http()).GetUserInfoAsync();

        Assert.False(AuthService.IsAuth);
        Assert.Equal(hasToken ? "" : "old", AuthService.UserInfo.UserName);
        Assert.Equal(hasToken ? ["api/account/getinfo/ann"] : [], server.Requests.Select(r => r.Path));
    }

    [Fact]
    public async Task J26_LocalStorage_SetsGetsAndRemovesStringsAndJson()
    {
        var storage = Services.GetRequiredService<LocalStorageService>();
        JSInterop.Setup<string?>("localStorage.getItem", "k").SetResult("v");

        await storage.SetItemAsync("k", "v");
        await storage.SetItemAsync("j", new JsonObject { ["a"] = 1 });
        Assert.Equal("v", await storage.GetItemAsync("k"));
        await storage.RemoveItemAsync("k");

        // Strings are stored as given and objects as their JSON text.
        Assert.Equal(["k=v", "j={\"a\":1}"], JSInterop.Invocations["localStorage.setItem"].Select(i => string.Join("=", i.Arguments)));
        Assert.Equal("k", JSInterop.VerifyInvoke("localStorage.removeItem").Arguments[0]);

        // the browser hands back the stored text; the generic read parses it
        JSInterop.Setup<string?>("localStorage.getItem", "j").SetResult("{\"a\":1}");
        Assert.Equal(1, (int)(await storage.GetItemAsync<JsonObject>("j"))!["a"]!);
    }

    [Fact]
    public void CloneDataSource_WithASourceType_KeepsAnItemWithoutData()
    {
        var list = new List<Models.ValueText> { new() { Value = 1, Text = "a", Data = new UserAuthInfo { UserName = "Ann" } }, new() { Value = 2, Text = "b" } };
        // Data of the given type is carried into the copy, and an item whose Data is null keeps
        // null.
        var copy = list.CloneDataSource(sourceType: typeof(UserAuthInfo));
        Assert.Equal("Ann", ((UserAuthInfo)copy[0].Data!).UserName);
        Assert.Equal((2, "b", null), ((int)copy[1].Value, copy[1].Text, (object?)copy[1].Data));
    }

    [Fact]
    public void J29_PopStateReportsBackToSubscribers()
    {
        bool? reported = null;
        // The handler records the flag it receives and answers false.
        Func<bool, bool> onBack = isprevent => { reported = isprevent; return false; };
        BackButtonService.OnBackButtonPressed += onBack;
        try
        {
            // A pop-state event with true is passed on to each OnBackButtonPressed subscriber.
            JsInvokeService.HandlePopStateEvent(true);
            Assert.True(reported);
        }
        finally { BackButtonService.OnBackButtonPressed -= onBack; }
        Assert.True(BackButtonService.OnBackClick(true));   // nobody listening: Back is allowed
    }

    [Fact]
    public async Task J32_BlazorRendererTest_RendersAComponentToHtml()
    {
        // An empty service provider is enough for components that need no services.
        await using var html = new HtmlRenderer(new ServiceCollection().BuildServiceProvider(), NullLoggerFactory.Instance);
        var renderer = new BlazorRendererTest(html);

        Assert.Contains("<strong>CalbeNex</strong>", await renderer.RenderComponent<Component1>());
        // Parameters go in as a name-to-value dictionary; HasEditColumn set to true brings up the
        // Edit Columns text.
        Assert.Contains("Edit Columns", await renderer.RenderComponent<GridTool>(new() { ["HasEditColumn"] = true }));
    }

    [Fact]
    public async Task J33_PromptComponent1AndLogWrite()
    {
        // Both the module import and its showPrompt call are mocked, so Prompt returns the mocked
        // answer.
        var module = JSInterop.SetupModule("./_content/CalbeNex/exampleJsInterop.js");
        module.Setup<string>("showPrompt", "Name?").SetResult("Bob");
        await using var interop = new ExampleJsInterop(JSInterop.JSRuntime);
        Assert.Equal("Bob", await interop.Prompt("Name?"));

        Assert.Contains("This component is defined in the <strong>CalbeNex</strong> library.", Render<Component1>().Markup);

        // Log.Write goes through this static runtime, so it is set here and reset in Dispose.
        ZennemexBlazorStaticValueService.jRuntime = JSInterop.JSRuntime;
        Log.Write("hello");
        Assert.Equal("hello", JSInterop.VerifyInvoke("console.log").Arguments[0]);
    }
}
