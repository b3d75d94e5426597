namespace Lunacy.Notifications;

/// <summary>
/// Shows short notices at the bottom of the window.
/// </summary>
public interface IToastService
{
    void Show(Toast toast);
}

public enum ToastIconType
{
    Checkmark,
    Compacted,
    Done,
    Error,
    InternetOff,
    Question,
    Success,
    Update,
    UpdateAvailable,
    Warning,
    WarningTriangle
}

/// <summary>
/// A notice with an icon, shown for some seconds. Callers name that time <c>timeout</c> or
/// <c>time</c>; the first given counts.
/// </summary>
public class Toast(ToastIconType iconType, string text, int? timeout = null, int? time = null)
{
    public const int DefaultSeconds = 4;

    public ToastIconType IconType { get; } = iconType;

    public string Text { get; } = text;

    public int Seconds { get; } = timeout ?? time ?? DefaultSeconds;

    /// <summary>
    /// A continuable toast gives way to the next one at once; one that is not stays for its time
    /// and the next waits for it.
    /// </summary>
    public bool IsContinuable { get; init; } = true;
}

/// <summary>
/// A notice with a spinner instead of an icon, shown until the token is cancelled.
/// </summary>
public class LoadingToast(string text, CancellationToken token) : Toast(default, text)
{
    public CancellationToken Token { get; } = token;
}

/// <summary>
/// A notice with a button that runs <see cref="Action"/>.
/// </summary>
public class ActionToast(ToastIconType iconType, string text, string actionText, Action action, int? timeout = null)
    : Toast(iconType, text, timeout)
{
    public string ActionText { get; } = actionText;

    public Action Action { get; } = action;
}
