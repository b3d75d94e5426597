/*
 * Tracks the active loader navigator and mirrors its search text and last selected element for the
 * view. ChangeNavigator swaps the navigator and subscribes to its updates. Each update
 * re-announces CurrentLoaderElement, and setting SearchText forwards the text to the navigator.
 */
using NewElrevo.AssistTools;
using Lunacy.Base;
using Lunacy.Mvvm;
using Lunacy.ViewModels;

// ReSharper disable once CheckNamespace
namespace NewElrevo.ViewModels.Assets;

public class WorkspaceNavigatorViewModel : ViewModelBase, IWorkspaceNavigator
{
    private string? _searchText;

    public ILoaderNavigator? Navigator { get; private set; }

    public string? SearchText
    {
        get => _searchText;
        set => Search(value);
    }

    public ILoaderElement? CurrentLoaderElement => Navigator?.GetLastSelectedElement();

    public event EventHandler<ILoaderNavigator>? NavigatorChanged;
    public event EventHandler<ILoaderElement?>? LoaderElementChanged;

    public void ChangeNavigator(ILoaderNavigator navigator)
    {
        Navigator = navigator ?? throw new NullReferenceException();
        RaisePropertyChanged(nameof(Navigator));

        NavigatorChanged?.Invoke(this, navigator);

        // The backing field is set directly, so taking over the navigator's text doesn't write it
        // back through Search.
        _searchText = Navigator.SearchText;
        RaisePropertyChanged(nameof(SearchText), nameof(CurrentLoaderElement));

        // Removing the handler before adding it keeps a single subscription when the same
        // navigator is selected again.
        Navigator.Updated -= NavigationOnUpdated;
        Navigator.Updated += NavigationOnUpdated;
    }

    private async void NavigationOnUpdated(object? sender, LoaderEventArgs e)
    {
        // Waiting for the reset means CurrentLoaderElement is read after the navigator has
        // finished resetting.
        await e.ResetCompletedTask;

        RaisePropertyChanged(nameof(CurrentLoaderElement));
        LoaderElementChanged?.Invoke(this, CurrentLoaderElement);
    }

    private void Search(string? searchText)
    {
        // Text set while there is no navigator is dropped, not stored.
        if (_searchText == searchText || Navigator == null)
        {
            return;
        }

        _searchText = searchText;
        Navigator.SearchText = searchText;
    }
}
