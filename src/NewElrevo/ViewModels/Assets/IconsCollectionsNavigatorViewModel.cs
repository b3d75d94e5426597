using System.Collections.ObjectModel;
using Lunacy.Base;
using Lunacy.DTO.Icons;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Lunacy.Services;
using Lunacy.Threading;
using Velvotro.Tools;
using Lunacy.ViewModels;
using NewElrevo.Settings;
using NewElrevo.ViewModels.Icons;

namespace NewElrevo.ViewModels.Assets;

public class IconsCollectionsNavigatorViewModel : ViewModelBase, ILoaderNavigator
{
    public ObservableCollection<IconsCollectionViewModel> IconsCollectionsViewModels { get; } = new();

    private readonly IconsCollectionsLoaderCreator _loaderCreator;

    private readonly IconNavigationViewModel _iconNavigation;
    
    private static readonly IThemeService ThemeService = IoC.Get<IThemeService>();
    
    private static readonly ISettingsService SettingsService = IoC.Get<ISettingsService>();

    public IconsCollectionViewModel? SelectedIconsCollection
    {
        get => _loaderCreator.IconsCollection;
        set
        {
            // Picking a collection also switches the workspace to the collections page; clearing
            // the selection does not.
            if (value is not null)
            {
                Messenger.Default.Send(new IconsAssetOpenPage(1));
            }
            _loaderCreator.ChangeArgs(value);
            RaisePropertyChanged(nameof(SelectedIconsCollection));
        }
    }

    public string SearchText
    {
        get => _iconNavigation.SearchText;
        set => _iconNavigation.SearchText = value;
    }

    public Blocker Loading { get; } = new();

    public event EventHandler<LoaderEventArgs>? Updated;

    public IconsCollectionsNavigatorViewModel(IconNavigationViewModel iconNavigation)
    {
        _iconNavigation = iconNavigation;
        _loaderCreator = new IconsCollectionsLoaderCreator
        {
            ArgsChangedAction = args =>
            {
                Updated?.Invoke(this, args);
            }
        };
        // The global subscription is removed in CleanUp; the collection icons are recoloured with
        // the theme's black on workspace setting changes.
        SettingsService.SettingChanged.SubscribeGlobal(AppSettingsOnSettingChanged);
    }
    
    private void AppSettingsOnSettingChanged(string arg)
    {
        if (arg == ElrevoSettings.Workspace.Name)
        {
            IconsCollectionsViewModels.ColorElementsRefresh(ThemeService.BlackColor);
        }
    }

    public override void CleanUp()
    {
        base.CleanUp();
        SettingsService.SettingChanged.UnsubscribeGlobal(AppSettingsOnSettingChanged);
    }

    public async Task<bool> Init()
    {
        try
        {
            // Loading stays blocked until this method returns, including while errors are logged.
            using var loading = Loading.Block();

            // All collections are fetched with zeroed paging and flags, then each one's content is
            // loaded in parallel. The answer replaces the list, which a reload that ran at the same
            // time (the sign-in's and the expanded section's at the start) may have filled already.
            var res = await IoC.Get<IIConsCollectionsClient>()
                .GetCollections(new IconsCollectionsRequest(0, 0, null, false, false, 0, false, false), CancellationToken.None);
            
            IconsCollectionsViewModels.Clear();
            IconsCollectionsViewModels.AddRange(res.Docs.Select(IconsCollectionViewModel.Create));
            await Task.WhenAll(IconsCollectionsViewModels.Select(p => p.UpdateContent(CancellationToken.None)));

            // Returns true once the list is fetched, empty or not (an account with no collections is
            // no failure); any exception is logged and gives false, and collections added before the
            // failure stay in the list.
            return true;
        }
        catch (Exception e)
        {
            Logger.Log($"Init IconsCollections: {e}");
        }

        return false;
    }

    public ILoader? GetLoader()
    {
        return _loaderCreator.Create();
    }

    public ILoaderElement? GetLastSelectedElement()
    {
        return _loaderCreator.IconsCollection;
    }
}
