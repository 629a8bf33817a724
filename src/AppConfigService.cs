using System;

namespace CalbeNex
{
    /// <summary>
    /// Holds the authentication settings shared across the application.
    /// </summary>
    public static class AppConfigService
    {
        /// <summary>
        /// Gets or sets the current authentication settings.
        /// </summary>
        public static AuthConfig AuthConfig { get; set; } = new AuthConfig();

        /// <summary>
        /// Indicates whether the temporary settings are in use.
        /// </summary>
        public static bool IsTempAuth = false;

        /// <summary>
        /// Gets or sets temporary settings with a freshly generated token.
        /// </summary>
        public static AuthConfig TempAppConfig { get; set; } = new AuthConfig { AuthToken = Guid.NewGuid().ToString() };
    }

    /// <summary>
    /// Represents authentication settings.
    /// </summary>
    public class AuthConfig
    {
        /// <summary>
        /// Gets the token used for the user interface.
        /// </summary>
        public string UserAuthToken => AuthToken + "-ui";

        /// <summary>
        /// Gets or sets the authentication token.
        /// </summary>
        public string AuthToken { get; set; } = string.Empty;
    }
}
