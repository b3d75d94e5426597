/*
 * Holds the currently selected collection and builds a loader for it. ChangeArgs stores the
 * selection and raises ArgsChangedAction with empty args. Create returns null when nothing is
 * selected.
 */
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public class IconsCollectionsLoaderCreator
{
    public const int PreviewsCount = 7;

    public IconsCollectionViewModel? IconsCollection { get; private set; }
    
    public Action<LoaderEventArgs>? ArgsChangedAction { get; init; }
    
    public void ChangeArgs(IconsCollectionViewModel? iconsCollectionsViewModel)
    {
        IconsCollection = iconsCollectionsViewModel;
        ArgsChangedAction?.Invoke(new LoaderEventArgs());
    }
    
    public ILoader? Create()
    {
        ILoader? loader = null;
        if (IconsCollection != null)
        {
            loader = new IconsCollectionsLoader(IconsCollection.Id);
        }
        return loader ;
    }
}
