/*
 * Loader arguments for a selected icon collection. Search text and purchased ids are delegated to
 * the wrapped icon loader arguments. Selecting a collection raises ArgsChanged, and CreateLoader
 * builds a collection loader only while a collection is selected.
 */
using System;
using System.Collections.Generic;
using Lunacy.ViewModels;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.ViewModels;

public class IconsCollectionsLoaderArgs : ILoaderArgs, IPurchasedArgs
{
    private readonly IconLoaderArgs _iconLoaderArgs;
    public IconsCollectionViewModel? IconsCollection { get; private set; }
    public string SearchText => _iconLoaderArgs.SearchText;
    public List<string> PurchasedObjectIdList => _iconLoaderArgs.PurchasedObjectIdList;

    public const int PreviewsCount = 7;

    public IconsCollectionsLoaderArgs(IconLoaderArgs iconLoaderArgs)
    {
        _iconLoaderArgs = iconLoaderArgs;
    }

    public void ChangeArgs(IconsCollectionViewModel? iconsCollectionsViewModel)
    {
        IconsCollection = iconsCollectionsViewModel;
        // Raised on every call, even for the same collection or null.
        ArgsChanged?.Invoke(this, new LoaderEventArgs());
    }

    /// <summary>
    /// Search changes go only to the wrapped args; this object's ArgsChanged is not raised.
    /// </summary>
    public void ChangeSearch(string searchText)
    {
        _iconLoaderArgs.ChangeSearch(searchText);
    }

    /// <summary>
    /// Returns null while no collection is selected; otherwise the loader is keyed by the
    /// collection's Id.
    /// </summary>
    public ILoader? CreateLoader()
    {
        ILoader? loader = null;

        if (IconsCollection != null)
        {
            loader = new IconsCollectionsLoader(IconsCollection.Id);
        }

        return loader;
    }

    public ILoaderElement? GetCurrentLoaderElement()
    {
        return IconsCollection;
    }

    public event EventHandler<LoaderEventArgs> ArgsChanged;
}
