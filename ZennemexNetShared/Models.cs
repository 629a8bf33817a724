namespace ZennemexNetShared.Models;

/// <summary>
/// Every server answer: an error flag with its message, and ErrorCode "401" when the session is refused.
/// </summary>
public class ServerResponse
{
    public bool IsError { get; set; }
    public string ErrorMessage { get; set; } = "";
    public string ErrorCode { get; set; } = "";
}

public class ServerResponse<T> : ServerResponse
{
    public T? Result { get; set; }
}

/// <summary>
/// A grid page request: Condition and Order are SQL fragments, PageNumber starts at 1.
/// </summary>
public class BindDataParam
{
    public string Condition { get; set; } = "";
    public string Order { get; set; } = "";
    public int PageSize { get; set; }
    public int PageNumber { get; set; } = 1;
}

public class BindDataResponse<T>
{
    public List<T>? Result { get; set; }
    public int Total { get; set; }
}

public class UploadResult
{
    public string FileName { get; set; } = "";
    public string? StoredFileName { get; set; }
    public bool Uploaded { get; set; }
    public int ErrorCode { get; set; }
    public string? ErrorMessage { get; set; }
    public bool? IsImage { get; set; }
    public GpsLocationResult? GpsInfo { get; set; }
    public string OrderNo { get; set; } = "";
    public string Description { get; set; } = "";
}

public class GpsLocationResult
{
    public bool IsNotEnabled { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
}

public class CameraImageUploadParam
{
    public string FileName { get; set; } = "";
    public byte[] ImageArray { get; set; } = [];
}

public class UserAuthInfo
{
    public string Token { get; set; } = "";
    public string UserName { get; set; } = "";
}
