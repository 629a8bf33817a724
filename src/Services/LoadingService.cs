namespace CalbeNex.Services;

/// <summary>
/// Raises show and hide events for the loader; ZennemexLoader counts them.
/// </summary>
public class LoadingService
{
    public event Action? OnShow;
    public event Action? OnHide;

    public void Show()
    {
        OnShow?.Invoke();
    }

    public void Hide()
    {
        OnHide?.Invoke();
    }
}
