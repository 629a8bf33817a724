// Stands in for the phone's devices (camera, GPS, permissions, native alert) when the example
// runs with a platform other than "WEB" in a browser.
using System.Globalization;
using CalbeNex.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using ZennemexNetShared.Models;

namespace Devices;

/// <summary>
/// "Takes" a 2 x 2 white 24-bit BMP built in code.
/// </summary>
public class CameraService : ICameraService
{
    public Task<Stream> TakePhotoAsync()
    {
        const int width = 2, height = 2, rowSize = 8; // 3 bytes a pixel, rows padded to 4 bytes
        var image = new byte[54 + rowSize * height];
        using (var writer = new BinaryWriter(new MemoryStream(image)))
        {
            writer.Write("BM"u8);
            writer.Write(image.Length); // file size
            writer.Write(0);            // reserved
            writer.Write(54);           // offset of the pixels
            writer.Write(40);           // size of the info header
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);     // planes
            writer.Write((short)24);    // bits a pixel; the rest of the header stays 0
        }
        Array.Fill(image, (byte)255, 54, rowSize * height);
        return Task.FromResult<Stream>(new MemoryStream(image));
    }
}

/// <summary>
/// The position from settings section "Devices": Latitude, Longitude, GpsNotEnabled.
/// </summary>
public class GpsLocationService(IConfiguration configuration) : IGpsLocationService
{
    public Task<GpsLocationResult> GetLocationAsync()
    {
        var section = configuration.GetSection("Devices");
        return Task.FromResult(new GpsLocationResult
        {
            IsNotEnabled = bool.TryParse(section["GpsNotEnabled"], out var off) && off,
            Latitude = double.TryParse(section["Latitude"], CultureInfo.InvariantCulture, out var lat) ? lat : null,
            Longitude = double.TryParse(section["Longitude"], CultureInfo.InvariantCulture, out var lon) ? lon : null
        });
    }
}

/// <summary>Every permission is granted.</summary>
public class DevicePermissionService : IDevicePermissionService
{
    public Task CheckPermissionsAsync() => Task.CompletedTask;
}

/// <summary>The native alert, shown as the browser's alert.</summary>
public class DialogService(IJSRuntime jsRuntime) : IDialogService
{
    public Task DisplayAlert(string title, string message, string cancel)
        => jsRuntime.InvokeVoidAsync("alert", title + "\n" + message).AsTask();
}

public static class DeviceStandInsExtensions
{
    public static IServiceCollection AddDeviceStandIns(this IServiceCollection services)
        => services.AddScoped<ICameraService, CameraService>()
            .AddScoped<IGpsLocationService, GpsLocationService>()
            .AddScoped<IDevicePermissionService, DevicePermissionService>()
            .AddScoped<IDialogService, DialogService>();
}
