using ZennemexNetShared.Models;

namespace CalbeNex.Services;

// What the host app hands in: it implements these and registers them.

/// <summary>
/// PlatformName is "WEB" in a browser; any other name counts as a device.
/// </summary>
public interface IPlatformService
{
    string PlatformName { get; }
}

/// <summary>
/// The app's own data, loaded by MainLayoutBase and cleared on logout.
/// </summary>
public interface IApplicationService
{
    Task BindParamTypesAsync();
    Task BindAuthParamsAsync(bool isreload);
    void OnLogOut();
}

public interface ICameraService
{
    Task<Stream> TakePhotoAsync();
}

public interface IDevicePermissionService
{
    Task CheckPermissionsAsync();
}

public interface IGpsLocationService
{
    Task<GpsLocationResult> GetLocationAsync();
}

public interface IDialogService
{
    Task DisplayAlert(string title, string message, string cancel);
}
