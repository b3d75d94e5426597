using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Lunacy.Notifications;
using Lunacy.ViewModels;
using Lunacy.Views;
using static NewElrevo.Tests.NewElrevo.MainWindowTests;

namespace NewElrevo.Tests.NewElrevo;

public class ToastTests
{
    [AvaloniaFact]
    public void AToastShowsForItsSeconds_ALoadingToastUntilItsTokenIsCancelled()
    {
        // A toast area of its own, as the main window's: the program's toasts come and go meanwhile.
        var toasts = new ToastViewModel();
        var view = new ToastView { DataContext = toasts };
        new Window { Content = view }.Show();
        bool Shows(string text) => view.IsEffectivelyVisible && view.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == text);

        var start = DateTime.UtcNow;
        toasts.Show(new Toast(ToastIconType.Success, "Shown for a second", timeout: 1) { IsContinuable = false });
        toasts.Show(new Toast(ToastIconType.Success, "Next"));
        Assert.True(WaitUntil(() => Shows("Shown for a second")));
        // One that is not continuable stays for its time; the next one waits for it.
        Assert.True(WaitUntil(() => Shows("Next")));
        Assert.True(DateTime.UtcNow - start > TimeSpan.FromSeconds(0.9));

        using var loading = new CancellationTokenSource();
        toasts.Show(new LoadingToast("Loading...", loading.Token));
        Assert.True(WaitUntil(() => Shows("Loading...")));
        loading.Cancel();
        Assert.True(WaitUntil(() => !Shows("Loading...") && toasts.Toast == null));
    }
}
