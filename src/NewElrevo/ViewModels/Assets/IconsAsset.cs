/*
 * Sets up the Icons workspace asset, which holds one shared detail view, preview and
 * export-settings object and hands them to two pages: the icon browser, which is shown first, and
 * the collections page. An IconsAssetOpenPage message switches between the pages, and going back
 * to the browser empties the collections list. Global setting changes are handled here too: a
 * workspace change re-reads the icon color and repaints color elements, and a simplified-SVG
 * change reloads the browser's icons. Open and Close save and restore the navigation scroll offset
 * across visits.
 */
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using NewElrevo.Settings;
using SkiaSharp;
using NewElrevo.ViewModels.Exporters;
using NewElrevo.ViewModels.Icons;

namespace NewElrevo.ViewModels.Assets;

public class IconsAsset : WorkspaceAsset
{
    /// <summary>
    /// 导航滚动条位置属性（用于切换页时保持滚动条位置）
    /// </summary>
    private double _navigateScrollVerticalOffset;

    /// <summary>
    /// 导航滚动条位置属性（用于切换页时保持滚动条位置）
    /// </summary>
    public double NavigateScrollVerticalOffset
    {
        get => _navigateScrollVerticalOffset;
        set => Set(ref _navigateScrollVerticalOffset, value);
    }

    /// <summary>
    /// Offset saved by Close and written back to the bound property by Open.
    /// </summary>
    private double _scrollVerticalOffset;

    /// <summary>
    /// Resolved from IoC once, when the type is initialized, and shared by every instance.
    /// </summary>
    private static readonly ISettingsService SettingsService = IoC.Get<ISettingsService>();

    public IconsDetailViewModel DetailViewModel { get; }

    public IconsElementViewModel Icons { get; }

    public IconsCollectionElementViewModel IconsCollections { get; }

    public ColorInspectorViewModel ColorInspectorViewModel { get; } = new ColorInspectorViewModel();

    /// <summary>
    /// This single object is passed to the detail view and both pages, so color and portion changes
    /// reach all of them.
    /// </summary>
    public IconsExportInfo IconsExportInfo { get; } = new IconsExportInfo()
    {
            Portion = 100
    };
    
    public IconPreviewViewModel PreviewViewModel { get; } = new IconPreviewViewModel();
    
    public IconsAsset()
        : base("Icons")
    {
        // Order matters: both pages take the detail view, and the collections navigator comes from
        // the browser model's navigation, so Icons must exist first.
        DetailViewModel = new IconsDetailViewModel(IconsExportInfo);
        Icons = new IconsElementViewModel(DetailViewModel, PreviewViewModel, IconsExportInfo);
        var iconsCollectionsNavigatorViewModel = Icons.Model.Navigation.CreateIconsCollectionsNavigation();
        IconsCollections = new IconsCollectionElementViewModel(DetailViewModel, PreviewViewModel, iconsCollectionsNavigatorViewModel, IconsExportInfo);
        Page = Icons;
        // Applies saved settings to the static IconViewModel state; an unparsable color leaves the
        // color as it was.
        TryRestoreColor();
        RestoreSimplifiedSvg();

        SettingsService.SettingChanged.SubscribeGlobal(AppSettingsOnSettingChanged);
        Messenger.Default.Register<IconsAssetOpenPage>(this, OnIconsAssetOpenPage);
    }

    private void OnIconsAssetOpenPage(IconsAssetOpenPage obj)
    {
        // Index 1 selects the collections page; 0 and any other value, such as 5, fall back to the
        // browser.
        var workspaceAssetPage = obj.PageIndex switch
        {
                0 => (IWorkspaceAssetPage<LoaderBaseViewModel>)Icons,
                1 => IconsCollections,
                _ => (IWorkspaceAssetPage<LoaderBaseViewModel>)Icons
        };
        // Reselecting the page already shown returns early, so the collections list is not
        // cleared.
        if (workspaceAssetPage == Page) return;
        if (workspaceAssetPage == Icons)
        {
            IconsCollections.Model.Clear();
        }

        Page = workspaceAssetPage;
    }

    private async void AppSettingsOnSettingChanged(string arg)
    {
        if (arg == ElrevoSettings.Workspace.Name)
        {
            // While the browser is the active loader, only its icons are repainted; otherwise both
            // lists are repainted.
            if (LoaderModel == Icons.Model)
                IconsColorChange(Icons.Model.Collection.OfType<IColorElement>());
            else
            {
                IconsColorChange(((LoaderBaseViewModel)IconsCollections.Model).Collection.OfType<IColorElement>());
                IconsColorChange(Icons.Model.Collection.OfType<IColorElement>());
            }
        }

        // A simplified-SVG change only acts while the browser page is shown; a missing setting
        // counts as true.
        if (Page != Icons || arg != ElrevoSettings.SimplifiedSVG.Name) return;
        
        // Clears the workspace selection before the icons are reloaded in the other mode.
        IoC.Get<IWorkspaceSelector>().Collection.Clear();
        await Icons.Model.SwitchSimplifiedSvg(SettingsService.Get(ElrevoSettings.SimplifiedSVG) ?? true);
    }

    private void IconsColorChange(IEnumerable<IColorElement> colorElements)
    {
        // If the saved color fails to parse, nothing changes and no element is refreshed.
        if (!SKColor.TryParse(SettingsService.Get(ElrevoSettings.Workspace).IconColor, out var color)) return;
        IconViewModel.EditColor = color;
        IconsExportInfo.Color = color;
        colorElements?.ColorElementsRefresh(color);
    }

    private void TryRestoreColor()
    {
        if (!SKColor.TryParse(SettingsService.Get(ElrevoSettings.Workspace).IconColor, out var color)) return;
        IconViewModel.EditColor = color;
        IconsExportInfo.Color = color;
    }

    private void RestoreSimplifiedSvg()
    {
        IconViewModel.IsSimplified = SettingsService.Get(ElrevoSettings.SimplifiedSVG) ?? true;
    }
    
    public override void Open()
    {
        NavigateScrollVerticalOffset = _scrollVerticalOffset;
    }

    public override void Close()
    {
        _scrollVerticalOffset = NavigateScrollVerticalOffset;
    }
}
