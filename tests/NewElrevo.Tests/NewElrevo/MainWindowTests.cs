using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Lunacy.Controls;
using NewElrevo.Views;

namespace NewElrevo.Tests.NewElrevo;

public class MainWindowTests
{
    [AvaloniaFact]
    public void StartShowsTheMainWindowWithItsBarsAndTheStandInsIcons()
    {
        var window = new MainWindow();
        window.Show();

        var sideBar = window.FindControl<WorkspaceLeftSideBarView>("LeftSideBar")!;
        var topBar = window.FindControl<WorkspaceTopBarView>("WorkspaceBar")!;
        var workspace = window.FindControl<Grid>("Workspace")!;
        // The section's navigator and its first icons come from the stand-in; an icon shows once its
        // preview is loaded.
        Assert.True(WaitUntil(() =>
        {
            window.UpdateLayout();
            return sideBar.IsVisible && topBar.IsVisible &&
                   workspace.GetVisualDescendants().OfType<IconControl>().Any(c => c.IsEffectivelyVisible && c.Preview != null);
        }));
        Assert.Contains(sideBar.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Categories");
    }

    /// <summary>Runs the UI thread's work until the condition holds, for at most 20 seconds.</summary>
    internal static bool WaitUntil(Func<bool> condition)
    {
        for (var end = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < end; Thread.Sleep(20))
        {
            Dispatcher.UIThread.RunJobs();
            if (condition())
                return true;
        }

        return false;
    }
}
