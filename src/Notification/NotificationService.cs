/*
 * Relays show and hide requests to subscribers through events, tagging each shown message with a
 * one-letter kind: M for a message, E for an error, W for a warning. With no subscriber attached,
 * each call does nothing.
 */
namespace CalbeNex.Notification;

public class NotificationService
{
    public event Action<string, string>? OnShow;
    public event Action? OnHide;

    public void ShowMessage(string Message)
    {
        OnShow?.Invoke(Message, "M");
    }

    public void ShowError(string Message)
    {
        OnShow?.Invoke(Message, "E");
    }

    public void ShowWarning(string Message)
    {
        OnShow?.Invoke(Message, "W");
    }

    public void Hide()
    {
        OnHide?.Invoke();
    }
}
