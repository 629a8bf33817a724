/*
 * Base for layout components that loads application and user data on startup and redirects when
 * authentication changes. On initialization it registers a browser popstate handler through JS. It
 * then loads parameter types, user info and auth parameters in that order. Only after that does it
 * subscribe to the auth event, mark itself loaded and call the AfterLoaded hook. On an auth
 * change, a logged-out user gets OnLogOut and is sent to /login, while a logged-in user has the
 * data reloaded and is sent to "/".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using CalbeNex.Notification;
using CalbeNex.StaticValueServices;

namespace CalbeNex.Services;

public abstract class MainLayoutBase : LayoutComponentBase, IDisposable
{
    [Inject] protected HttpService httpService { get; set; } = null!;
    [Inject] protected IJSRuntime jsRuntime { get; set; } = null!;
    [Inject] protected LoadingService loadingService { get; set; } = null!;

    [Inject] protected NotificationService notificationService { get; set; } = null!;

    [Inject] protected IApplicationService applicationService { get; set; } = null!;

    [Inject] protected AuthService authService { get; set; } = null!;

    [Inject] protected NavigationManager navigationManager { get; set; } = null!;

    protected bool isLoaded = false;


    protected override async Task OnInitializedAsync()
    {
        await jsRuntime.InvokeVoidAsync("registerPopStateEvent");
        await InitDataAsync();
        // The subscription comes after the first data load, so an auth change raised during
        // InitDataAsync does not start a second load.
        authService.OnAuthAsync += AuthService_OnAuth;
        isLoaded = true;
        AfterLoaded();
    }
    protected virtual void AfterLoaded()
    {

    }

    private async Task InitDataAsync()
    {
        await applicationService.BindParamTypesAsync();
        await authService.GetUserInfoAsync();
        await applicationService.BindAuthParamsAsync(true);
        // The redirect check runs after user info has been fetched, so it reads IsAuth as it
        // stands after that step.
        SetAuthorization();
    }

    private async Task AuthService_OnAuth()
    {
        if (!AuthService.IsAuth)
        {
            applicationService.OnLogOut();
            // With forceLoad false and replace false, this navigates within the app and adds a
            // browser history entry.
            navigationManager.NavigateTo("/login", false, false);
        }
        else
        {
            await InitDataAsync();
            navigationManager.NavigateTo("/", false, false);
        }
    }

    protected void SetAuthorization()
    {
        if (!AuthService.IsAuth)
        {
            navigationManager.NavigateTo("/login", false, false);
        }
    }

    protected virtual void OnDispose()
    {

    }

    /// <summary>
    /// Removes the OnAuthAsync subscription; subclasses handle their own cleanup in OnDispose.
    /// </summary>
    public void Dispose()
    {
        authService.OnAuthAsync -= AuthService_OnAuth;
        OnDispose();
    }
}
