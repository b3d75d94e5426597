using Lunacy.ViewModels;
using Lunacy.Base;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Lunacy.Common.Messages;
using Lunacy.Controls;
using Lunacy.License;
using Lunacy.Mvvm;
using NewElrevo.ViewModels;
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
        window.Close();
    }

    /// <summary>
    /// Puts the program that the tests share back as it starts, once its lists are loaded: signed out,
    /// no dialog, popup, splash or toast, no search, the photos' and illustrations' first choices, the
    /// icons section on its first page with the start's style and category, nothing selected.
    /// </summary>
    internal static void Restore()
    {
        if (IoC.Get<IAuthService>().IsLoggedIn)
            IoC.Get<IAuthService>().Logout();
        MainViewModel.Locator.CloseDialogCommand.Execute(null);
        Messenger.Default.Send(new PopupMessage(null));
        Messenger.Default.Send(new SplashScreenMessage(null));
        var workspace = MainViewModel.Locator.WorkspaceViewModel;
        var (icons, photos, illustrations) = (workspace.IconsAsset.Icons.Model, workspace.PhotosAsset.Photos.Model, workspace.IllustrationsAsset.Illustrations.Model);
        var (photo, illustration) = (photos.Navigation, illustrations.Navigation);
        (photo.SearchText, photo.SelectedType, photo.SelectedOrder) = (null, photo.Types.FirstOrDefault(), photo.Orders.FirstOrDefault());
        (illustration.SearchText, illustration.SelectedStyle, illustration.SelectedCategory) = (null, illustration.Styles.FirstOrDefault(), illustration.Categories.FirstOrDefault());
        icons.Navigation.SearchText = null;
        Messenger.Default.Send(new IconsAssetOpenPage(0));
        workspace.SelectedAsset = workspace.IconsAsset;
        Messenger.Default.Send(new IconsNavigationMessage("all", "free-icons"));
        Assert.True(WaitUntil(() => icons.Navigation.SelectedPlatform?.Code == "all" && icons.Navigation.SelectedCategory?.Code == "free-icons" &&
                                    !icons.IsResetLoading && !photos.IsResetLoading && !illustrations.IsResetLoading));
        workspace.WorkspaceSelector.Collection.Clear();
        CloseToasts();
    }

    /// <summary>
    /// Closes the toasts that earlier tests left showing or waiting, so that a test sees its own toast
    /// at once rather than after theirs have timed out.
    /// </summary>
    internal static void CloseToasts()
    {
        var toasts = IoC.Get<ToastViewModel>();
        for (var i = 0; i < 50 && toasts.Toast != null; i++)
        {
            toasts.CloseCommand.Execute(null);
            Dispatcher.UIThread.RunJobs();
        }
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
