/*
 * Keeps the app-wide login state in static fields. Login writes the auth token and user name to
 * local storage, asks the server for the user's details, then notifies subscribers through
 * OnAuthAsync. GetUserInfoAsync sets IsAuth to false when no auth token is stored or the server
 * call fails, and otherwise replaces UserInfo with the server's result. Logout clears the static
 * state and raises the same event. BackButtonService passes a back-button press to whatever
 * handler is subscribed and returns true when there is none.
 */
using CalbeNex.Models;
using ZennemexNetShared.Models;
using System;
using System.Threading.Tasks;

namespace CalbeNex.Services
{
    public class AuthService
    {
        /// <summary>
        /// Static, so every AuthService instance and any other code read the same user; on failure
        /// or logout it is reset to an empty object rather than null.
        /// </summary>
        public static UserAuthInfo UserInfo = new UserAuthInfo();
        public static bool IsAuth = false;

        private LocalStorageService localStorage;
        private HttpService httpService;
        public event Func<Task> OnAuthAsync;

        public AuthService(LocalStorageService localStorage, HttpService httpService)
        {
            this.localStorage = localStorage;
            this.httpService = httpService;
        }

        public async Task GetUserInfoAsync()
        {
            // Starts true and is cleared by either failure branch, so IsAuth is written only once,
            // at the end.
            bool isauth = true;
            if (!await HasAuthAsync())
            {
                IsAuth = false;
                return;
            }

            string token = await localStorage.GetItemAsync(AppConfigService.AuthConfig.UserAuthToken);
            // Quote characters are removed before the value is appended to the request path.
            token = token.Replace("\"", "").Replace("'", "");
            ServerResponse<UserAuthInfo> res = await httpService.PostAsync<UserAuthInfo>("api/account/getinfo/" + token, null, true);
            if (res.IsError)
            {
                UserInfo = new UserAuthInfo();
                isauth = false;
            }
            else
            {
                try
                {
                    // If res.Result is null, the property access on the next line throws, and the
                    // catch resets the user and leaves IsAuth false.
                    UserInfo = res.Result;
                    await localStorage.SetItemAsync(AppConfigService.AuthConfig.UserAuthToken, res.Result.UserName);
                }
                catch
                {
                    UserInfo = new UserAuthInfo();
                    isauth = false;
                }
            }
            IsAuth = isauth;
        }

        public async Task LoginAsync(UserAuthInfo userinfo)
        {
            await localStorage.SetItemAsync(AppConfigService.AuthConfig.AuthToken, userinfo.Token);
            await localStorage.SetItemAsync(AppConfigService.AuthConfig.UserAuthToken, userinfo.UserName);

            // Runs after both keys are stored, because GetUserInfoAsync reads them.
            await GetUserInfoAsync();

            // Subscribers are told only after IsAuth and UserInfo have been updated.
            if (OnAuthAsync != null)
                await OnAuthAsync();
        }

        public async Task SetLogoutAsync()
        {
            await localStorage.RemoveItemAsync(AppConfigService.AuthConfig.AuthToken);
            Logout();
        }

        public void Logout()
        {
            IsAuth = false;
            UserInfo = new UserAuthInfo();

            if (OnAuthAsync is not null)
                OnAuthAsync();
        }

        public async Task<bool> HasAuthAsync()
        {
            string tokenName = AppConfigService.AuthConfig.AuthToken;
            var storedToken = await localStorage.GetItemAsync(tokenName);
            // Only the presence of a stored value is checked, not its content.
            return storedToken is not null;
        }

    }

    public static class BackButtonService
    {
        public static event Func<bool, bool> OnBackButtonPressed;

        /// <summary>
        /// Returns the subscriber's answer when one is attached; otherwise returns true.
        /// </summary>
        public static bool OnBackClick(bool isprevent)
        {
            if (OnBackButtonPressed != null)
                return OnBackButtonPressed(isprevent);
            else
                return true;
        }
    }
}
