/*
 * Holds the current loader navigator, current element and search text, lets callers swap
 * navigators, and raises events when the navigator or element changes.
 */
using System;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public interface IWorkspaceNavigator
{
    ILoaderNavigator Navigator { get; }
    ILoaderElement CurrentLoaderElement { get; }
    string SearchText { get; }
    void ChangeNavigator(ILoaderNavigator navigator);
    void CleanUp();
        
    event EventHandler<ILoaderNavigator> NavigatorChanged;
    event EventHandler<ILoaderElement> LoaderElementChanged;
}
