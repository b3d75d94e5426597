/*
 * Navigation model for the icon browser that keeps a synthetic "All" category first and a header
 * describing the current loader. Initialization, category updates and loader creation arrive as
 * base-class hooks; OnLoaderCreated sets Header from a search count or the selected category title
 * and keeps it current as the search count changes. Platform lookups and the platform code are
 * forwarded to LoaderCreator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NewElrevo.AssistTools;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.ViewModels.Icons
{
    public sealed class IconNavigationViewModel : IconNavigationBaseViewModel
    {
        private readonly IconCategoryViewModel _customCategory;

        public string Header { get; private set; }

        public IconNavigationViewModel()
        {
            // Created once, so the same category object stays at index 0 across every category
            // refresh.
            _customCategory = new IconCategoryViewModel(@"All", "custom_all", LoaderCreator);
        }

        protected override void OnCategoriesUpdated(IEnumerable<IconCategoryViewModel> categories)
        {
            // Clearing before re-adding keeps "All" first and drops categories missing from the
            // new list.
            Categories.Clear();
            Categories.Add(_customCategory);
            Categories.AddRange(categories);
        }

        protected override Task<bool> OnInit()
        {
            // The slice passes every ignored platform code except the first one.
            return LoaderCreator
                        .Initialize(IconPlatformViewModel.IgnoredPlatformCodes[1..])
                        .WithLoadingToast("Initialization...");
        }

        protected override void OnUpdated(LoaderEventArgs args)
        {
            // Asks the icons asset to open its first page before the base class handles the
            // update.
            Messenger.Default.Send(new IconsAssetOpenPage(0));
            base.OnUpdated(args);
        }

        protected override async Task OnLoaderCreated(ILoader loader)
        {
            if (loader is IconsSearchLoader iconsSearchLoader)
            {
                // Waits for the total count before the header is first set.
                Header = GetSearchHeader(await iconsSearchLoader.FetchCountAllTask, iconsSearchLoader.IsOfflineResult);
                // Each search loader gets its own handler, which rebuilds the header with the new
                // count and raises the change through Dispatcher.Run.
                iconsSearchLoader.CountAllChanged += newCount =>
                {
                    Header = GetSearchHeader(newCount, iconsSearchLoader.IsOfflineResult);
                    Dispatcher.Run(() =>
                    {
                        RaisePropertyChanged(nameof(Header));
                    });
                };
            }
            else
            {
                Header = LoaderCreator.Category?.Title;
            }
            RaisePropertyChanged(nameof(Header));
        }

        private string GetSearchHeader(int count, bool offline)
        {
            // For example, 12 hits for "cat" read "12 'cat' icons found", or "12 saved 'cat' icons
            // (offline)" for offline results; a count of zero falls back to the category title,
            // which may be null.
            return count > 0
                ? offline ? $"{count} saved '{LoaderCreator.SearchText}' icons (offline)" : $"{count} '{LoaderCreator.SearchText}' icons found"
                : LoaderCreator.Category?.Title;
        }

        public IconsCollectionsNavigatorViewModel CreateIconsCollectionsNavigation()
        {
            return new IconsCollectionsNavigatorViewModel(this);
        }

        public IconPlatformViewModel TryGetPlatform(string id)
        {
            return LoaderCreator.TryGetPlatform(id);
        }

        public string GetPlatformCode()
        {
            return LoaderCreator.PlatformCode;
        }
    }
}
