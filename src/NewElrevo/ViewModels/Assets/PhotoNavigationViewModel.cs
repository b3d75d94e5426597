/*
 * Supplies the photo browser's type and sort choices and the header text above the results. OnInit
 * registers five type options and two order options with the loader creator. Once a loader exists,
 * OnLoaderCreated sets Header from the search count or the selected type's title. It raises the
 * change itself, because the setter does not.
 */
using Lunacy.Mvvm;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public class PhotoNavigationViewModel : PhotosNavigationBaseViewModel
{
    public string? Header { get; private set; }

    protected override bool OnInit()
    {
        LoaderCreator.PhotoTypeViewModels.Add(new PhotoTypeViewModel("Photo", "photo"));
        LoaderCreator.PhotoTypeViewModels.Add(new PhotoTypeViewModel("Model", "model"));
        LoaderCreator.PhotoTypeViewModels.Add(new PhotoTypeViewModel("Object", "object"));
        LoaderCreator.PhotoTypeViewModels.Add(new PhotoTypeViewModel("Collage", "collage"));
        LoaderCreator.PhotoTypeViewModels.Add(new PhotoTypeViewModel("Background", "background"));
        LoaderCreator.PhotoOrderViewModels.Add(new PhotoOrderViewModel("Latest", "latest"));
        LoaderCreator.PhotoOrderViewModels.Add(new PhotoOrderViewModel("Oldest", "oldest"));
        return true;
    }

    protected override void SelectByDefault()
    {
        SelectedType = Types.FirstOrDefault();
    }

    protected override async Task OnLoaderCreated(ILoader loader, bool searchEnable)
    {
        if (searchEnable && loader is PhotosLoader photosLoader)
        {
            var total = await photosLoader.FetchCountAllTask;
            // With search on and 12 matches for "cat", this gives "12 'cat' photos found"; a zero
            // count falls back to the type title, which may be null.
            Header = total > 0 ? $"{total} '{LoaderCreator.SearchText}' photos found" : LoaderCreator.PhotoTypeViewModel?.Title;
        }
        else
        {
            Header = LoaderCreator.PhotoTypeViewModel?.Title;
        }

        RaisePropertyChanged(nameof(Header));
    }
}
