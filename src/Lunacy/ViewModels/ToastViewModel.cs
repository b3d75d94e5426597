using System.Windows.Input;
using Lunacy.Mvvm;
using Lunacy.Notifications;

namespace Lunacy.ViewModels;

/// <summary>
/// The toast area of the window, and the program's toast service: one toast shows at a time.
/// A new toast replaces a continuable one at once and waits behind one that is not. A toast goes
/// when its seconds are up (a loading toast when its token is cancelled), when it is closed, or
/// when its button is pressed.
/// </summary>
public class ToastViewModel : ViewModelBase, IToastService
{
    private readonly Queue<Toast> _waiting = new();
    private readonly object _lock = new();
    private Toast? _toast;
    private Toast? _shown;

    /// <summary>
    /// The toast the view shows; set on the UI thread.
    /// </summary>
    public Toast? Toast
    {
        get => _shown;
        private set
        {
            _shown = value;
            RaisePropertyChanged();
        }
    }

    public ICommand CloseCommand => field ??= Make(() => Hide(_toast));

    public ICommand ActionCommand => field ??= Make(() =>
    {
        var toast = _toast as ActionToast;
        Hide(toast);
        toast?.Action();
    });

    public void Show(Toast toast)
    {
        lock (_lock)
        {
            if (_toast is { IsContinuable: false })
            {
                _waiting.Enqueue(toast);
                return;
            }
        }

        Display(toast);
    }

    private void Display(Toast toast)
    {
        lock (_lock)
            _toast = toast;
        Run(() => Toast = toast);
        if (toast is LoadingToast loading)
            loading.Token.Register(() => Hide(loading));
        else
            Task.Delay(TimeSpan.FromSeconds(toast.Seconds)).ContinueWith(_ => Hide(toast));
    }

    /// <summary>
    /// Takes the toast away if it still shows, and shows the next one waiting.
    /// </summary>
    private void Hide(Toast? toast)
    {
        Toast? next;
        lock (_lock)
        {
            if (toast is null || _toast != toast)
                return;
            _toast = null;
            _waiting.TryDequeue(out next);
        }

        if (next is null)
            Run(() => Toast = null);
        else
            Display(next);
    }

    private static void Run(Action action)
    {
        if (Dispatcher is null)
            action();
        else
            Dispatcher.Run(action);
    }
}
