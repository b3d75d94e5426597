using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.DTO.Icons;
using Lunacy.Gdf.Abstract;
using Lunacy.License;
using Lunacy.Services;
using SkiaSharp;

namespace Lunacy.ViewModels;

/// <summary>
/// An icon that is exported as SVG or PNG.
/// </summary>
public interface IIconSvg : ILicenseElement
{
    string Title { get; }

    /// <summary>
    /// A multicoloured icon keeps its colours; the others are drawn in the chosen colour.
    /// </summary>
    bool IsMulticolor { get; }

    bool IsFree { get; }

    /// <summary>
    /// Free, purchased or covered by the assets licence.
    /// </summary>
    bool IsExportable { get; }

    string Platform { get; }

    void ChangeExportSize(int size);

    /// <summary>
    /// Loads a preview of at least pixelSize (the icon control's preview asks for its export size).
    /// </summary>
    Task LoadPreviewAsync(int pixelSize, CancellationToken token);

    Task<byte[]> DownloadPngAsync(int pixelSize, SKColor color, CancellationToken token);

    Task<Stream> LoadSource(CancellationToken token);
}

/// <summary>
/// A catalogue icon: its PNG preview (drawn in Color unless multicoloured), its SVG (simplified or
/// not, as the setting was when it was listed) and its PNG at a size and colour.
/// </summary>
public class IconViewModel : AssetViewModelBase<IconData>, IIconSvg, IColorElement
{
    /// <summary>
    /// Raster sizes below this are free in every style (the licence's first paid PNG size).
    /// </summary>
    private const int FirstPaidSize = 128;

    private const int DefaultMaxFreeExportSize = 100;

    private readonly bool _isSimplified = IsSimplified;
    private int _previewSize = 48;

    /// <summary>
    /// The colour icons are drawn and exported in; null: the theme's black.
    /// </summary>
    public static SKColor? EditColor { get; set; }

    /// <summary>
    /// Whether icons listed from now on give their simplified SVG.
    /// </summary>
    public static bool IsSimplified { get; set; } = true;

    /// <summary>
    /// The largest raster size exported free in a style: its largest size below the first paid one,
    /// or 100 for a style without one and for "all", whose icons come in every style.
    /// </summary>
    public static int GetMaxFreeExportSize(string platformCode, IEnumerable<int> exportSizes) =>
        platformCode == IconPlatformViewModel.IgnoredPlatformCodes[0]
            ? DefaultMaxFreeExportSize
            : exportSizes.Where(p => p < FirstPaidSize).DefaultIfEmpty(DefaultMaxFreeExportSize).Max();

    public IconViewModel(IconData model) : base(model)
    {
        LicenseVerification();
        UpdateColor(EditColor ?? IoC.Get<IThemeService>().BlackColor);
    }

    public bool IsMulticolor => Model.IsColor ?? true;

    public string Platform => Model.Platform;

    public bool IsExportable { get; private set; }

    public SKColor Color { get; private set; }

    public int ExportSize { get; private set; }

    protected override bool HasCurrentPreview => Preview is IconPngPreview preview && preview.PixelSize >= _previewSize;

    public void ChangeExportSize(int size)
    {
        ExportSize = size;
        RaisePropertyChanged(nameof(ExportSize));
    }

    public void UpdateColor(SKColor color)
    {
        Color = color;
        RaisePropertyChanged(nameof(Color));
    }

    /// <summary>
    /// Loads a preview of at least pixelSize; a smaller request keeps the larger preview.
    /// </summary>
    public Task LoadPreviewAsync(int pixelSize, CancellationToken token)
    {
        _previewSize = Math.Max(_previewSize, pixelSize);
        return UpdateContent(token);
    }

    /// <summary>
    /// The server paints a single-colour icon in the colour; its alpha is applied here.
    /// </summary>
    public async Task<byte[]> DownloadPngAsync(int pixelSize, SKColor color, CancellationToken token)
    {
        var colorQuery = IsMulticolor ? "" : $"&color={color.Red:X2}{color.Green:X2}{color.Blue:X2}";
        var png = await CatalogueApi.GetBytes($"{FileUrl}.png?size={pixelSize}{colorQuery}", token);
        return IconPngPreview.ApplyAlpha(png, IsMulticolor ? byte.MaxValue : color.Alpha);
    }

    protected override Task<Stream> OnLoadSource(CancellationToken token) =>
        CatalogueApi.GetStream($"{FileUrl}.svg?simplified={(_isSimplified ? "true" : "false")}", token);

    protected override Task<Stream> OnLoadPreviewAsync(CancellationToken token) =>
        CatalogueApi.GetStream($"{FileUrl}.png?size={_previewSize}", token);

    protected override Task<object> CreatePreview(Stream stream) => Task.FromResult<object>(IconPngPreview.Decode(stream));

    protected override bool UpdatePurchase()
    {
        var purchased = IoC.Get<IPurchaseClient>().HasPurchase(SubscriptionType.VectorIcons, Id);
        IsExportable = purchased || IsFree || IoC.Get<ILicenseService>().AssetsLicense.Active;
        RaisePropertyChanged(nameof(IsExportable));
        return purchased;
    }

    private string FileUrl => $"{CatalogueApi.Icons}icons/{CatalogueApi.Q(Id)}";
}
