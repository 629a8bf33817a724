/*
 * Starts the example web host. It registers interactive server Razor components, the API stub, and
 * the scoped services the library's components inject. After building, it serves static files,
 * maps the stub's endpoints and maps the app's components.
 */
using ApiStub;
using CalbeNex;
using CalbeNex.ControlsLite;
using CalbeNex.Notification;
using CalbeNex.Services;
using Devices;
using Example;
using Example.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddApiStub(builder.Configuration);

// The host's part: the services the library's components and pages inject.
var apiBaseAddress = builder.Configuration["ApiBaseAddress"];
// Without ApiBaseAddress, requests go to the app's own base URI, where MapApiStub answers them.
builder.Services.AddScoped(sp => new HttpClient
{
    BaseAddress = new Uri(string.IsNullOrEmpty(apiBaseAddress) ? sp.GetRequiredService<NavigationManager>().BaseUri : apiBaseAddress)
});
builder.Services.AddScoped<LoadingService>();
builder.Services.AddScoped<NotificationService>();
builder.Services.AddScoped<LocalStorageService>();
builder.Services.AddScoped<HttpService>();
builder.Services.AddScoped<AuthService>();
builder.Services.AddScoped<ModalDialogService>();
builder.Services.AddScoped<ZennemexValidationTriggerService>();
builder.Services.AddScoped<ExampleJsInterop>();
builder.Services.AddScoped<HtmlRenderer>();
builder.Services.AddScoped<BlazorRendererTest>();
builder.Services.AddScoped<ApplicationService>();
// Both names resolve to the same scoped instance, so code injecting either sees the same
// ParamTypes.
builder.Services.AddScoped<IApplicationService>(sp => sp.GetRequiredService<ApplicationService>());
var platform = new PlatformService(builder.Configuration["Platform"] ?? "WEB");
builder.Services.AddSingleton<IPlatformService>(platform);
if (platform.PlatformName != "WEB")
    builder.Services.AddDeviceStandIns();
AppConfigService.AuthConfig.AuthToken = "calbenex-example-token";

var app = builder.Build();
// Files under node_modules are served at /lib.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "node_modules")),
    RequestPath = "/lib"
});
app.UseAntiforgery();
app.MapStaticAssets();
app.MapApiStub();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(CalbeNex.Controls.ZennemexCalenderView).Assembly);
app.Run();
