/*
 * Keeps the icon export options: four file formats and a size list built from recently pushed
 * sizes, then a null separator, then the selected platform's sizes. Platform data arrives through
 * navigation updates, which rebuild the list and restore the format and size saved in export
 * settings. Every choice of format or size is written back to settings and recomputes ExportMode:
 * SVG, or a size above the platform's free limit, gives Full, and anything else gives Demo.
 */
using NewElrevo.Export;
using NewElrevo.Settings;
using Elrevo.ViewModels.Assets.Icons.Export;
using Lunacy;
using Lunacy.Base;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using System.Windows.Input;
using NewElrevo.ViewModels.Exporters;
using NewElrevo.ViewModels.Icons;

namespace NewElrevo.ViewModels.Assets;

public sealed class IconsExportViewModel : AssetExportViewModelBase
{
    private ICommand pushSizeCommand;
    public ICommand PushSizeCommand =>
        pushSizeCommand ??= Make<string>(OnPushSize);

    private IEnumerable<IconSize> _platformSizes = [];
    /// <summary>
    /// Free size limit used until a platform update replaces it.
    /// </summary>
    private int _maxFreeExportSize = 100;

    public IconsExportViewModel(IconsExportInfo exportInfo)
        : base(exportInfo)
    {
        UpdateGenerators([
            new PngExportGenerator(),
            new SvgExportGenerator(),
            new PdfExportGenerator(),
            new IcoExportGenerator()
        ], null);
        // Nothing is selected here, which would store the first format and size over the saved
        // ones; OnUpdate selects the saved ones once the style's sizes are listed.
        UpdateSizes(IconSize.DefaultIconSizes().ToArray(), null);
        IoC.Get<IWorkspaceNavigator>().NavigatorChanged += OnNavigatorChanged;
    }

    private void OnNavigatorChanged(object sender, ILoaderNavigator e)
    {
        if(e is not IconNavigationViewModel n)
            return;
        // Unsubscribing first keeps the handler attached only once, even if the same navigator is
        // reported again.
        n.Updated -= NavigationOnUpdated;
        n.Updated += NavigationOnUpdated;
    }

    private async void NavigationOnUpdated(object sender, LoaderEventArgs e)
    {
        // Waits for the navigator's reset to finish so that SelectedPlatform reflects the new
        // data.
        await e.ResetCompletedTask;
        if (sender is IconNavigationViewModel nav && nav.SelectedPlatform is not null)
        {
            _maxFreeExportSize = IconViewModel.GetMaxFreeExportSize(nav.GetPlatformCode(), nav.SelectedPlatform.ExportSizes);
            // Lazy projection: each enumeration of _platformSizes builds new IconSize objects.
            _platformSizes = nav.SelectedPlatform.ExportSizes.Select(p => new IconSize(p));
            UpdateSizes(GetAllSizes(), null);
            OnUpdate();
        }
    }

    private void OnPushSize(string value)
    {
        if (!(IconSize.TryParse(value, out IconSize iconSize)))
            return;
        // Matching is by width only; an existing entry is just selected, and the recent sizes stay
        // untouched.
        var size = Sizes.FirstOrDefault(p => p?.Width == iconSize.Width);
        if (size is not null)
        {
            SelectedSize = size;
            return;
        }

        Sizes.Insert(0, iconSize);
        SelectedSize = iconSize;
        // This is checked before the recent list is updated. With five recents, Sizes is [new,
        // r1..r5, null, ...] after the insert, so index 5 drops the oldest one, r5.
        if (SettingsService.Get(ElrevoSettings.Editor).RecentIconSizes.Length == 5)
            Sizes.RemoveAt(5);
        UpdateRecentSizes(iconSize);
        // One recent size now means the list was empty before, so the missing separator is added
        // after it; for example, pushing 48 gives [48, null, 16, 24, ...].
        if (SettingsService.Get(ElrevoSettings.Editor).RecentIconSizes.Length == 1)
            Sizes.Insert(1, null);
    }

    private IEnumerable<IconSize> GetAllSizes()
    {
        var sizes = SettingsService.Get(ElrevoSettings.Editor).RecentIconSizes;
        if (sizes.Length == 0)
            return _platformSizes;
        return sizes.Select(p => new IconSize(p))
            .Append(null)
            .Concat(_platformSizes);
    }

    private void UpdateRecentSizes(IconSize iconSize)
        => SettingsService.Update(ElrevoSettings.Editor, x =>
        {
            // Newest width first, capped at five.
            return new EditorSettings(x.RecentIconSizes.Prepend(iconSize.Width).Take(5).ToArray());
        });

    protected override void OnUpdate()
    {
        if (int.TryParse(SettingsService.Get(ElrevoSettings.Export).IconSize, out var size))
        {
            // Falls back to the first entry when the saved width is not in the list.
            SelectedSize = Sizes.FirstOrDefault(p => p?.Width == size) ?? Sizes.FirstOrDefault();
        }
        else
        {
            SelectedSize = Sizes.FirstOrDefault();
        }

        var selectedGenerator = Generators.FirstOrDefault(p => p.FileExtension == SettingsService.Get(ElrevoSettings.Export).IconFormat);
        if (selectedGenerator == null)
            selectedGenerator = Generators.FirstOrDefault(p => p is SvgExportGenerator);

        SelectedGenerator = selectedGenerator;
    }

    protected override void OnSelectGenerator(IFileExportGenerator generator)
    {
        SettingsService.Update(ElrevoSettings.Export, x => x with
        {
            IconFormat = generator.FileExtension
        });
        ExportMode = IsQualityExportMode(generator, SelectedSize)
            ? ExportMode.Full
            : ExportMode.Demo;
    }

    protected override void OnSelectSize(IAssetSize assetSize)
    {
        SettingsService.Update(ElrevoSettings.Export, x => x with
        {
            IconSize = assetSize.Width.ToString()
        });
        ExportMode = IsQualityExportMode(SelectedGenerator, assetSize)
            ? ExportMode.Full
            : ExportMode.Demo;
    }

    private bool IsQualityExportMode(IFileExportGenerator generator, IAssetSize assetSize)
        => generator is SvgExportGenerator ||
           assetSize is not null && assetSize.Width > _maxFreeExportSize;
}
