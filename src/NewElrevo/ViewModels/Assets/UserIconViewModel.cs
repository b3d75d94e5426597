/*
 * Represents one icon of a user collection, built from a collection response by Create, which
 * takes the current edit color, or by CreatePreview, which always uses the theme's black. Previews
 * are PNGs fetched at a size that only grows, and they return null when the signed-in token has
 * changed since construction; the source is the SVG download. PNG exports send a hex color unless
 * the icon is multicolor and apply alpha afterwards. Rename and delete call the client first and
 * change local state or send a message only on success.
 */
using System.Xml.Serialization;
using Lunacy;
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.DTO.Icons;
using Lunacy.Events;
using Lunacy.License;
using Lunacy.Gdf.Abstract;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Lunacy.Services;
using Lunacy.ViewModels;
using SkiaSharp;

namespace NewElrevo.ViewModels.Assets;

/// <summary>
/// View model for one icon inside a user's collection; rename (in place, through its rename view
/// model) and delete act on that collection through the icons client.
/// </summary>
public class UserIconViewModel : AssetViewModelBase<UserIconData>, IIconSvg, IDeletable, IColorElement, IRename
{
    /// <summary>
    /// Client resolved once for all instances, when the type is initialized.
    /// </summary>
    private static readonly IIConsCollectionsClient Client = IoC.Get<IIConsCollectionsClient>();

    public static UserIconViewModel Create(IconsCollectionsIconInfoResponse iconInfoResponse, string collectionId) =>
        new(iconInfoResponse.Id,
            iconInfoResponse.Name,
            iconInfoResponse.IsUserSource,
            iconInfoResponse.IsFree,
            iconInfoResponse.IsColor,
            iconInfoResponse.Url,
            iconInfoResponse.Platform,
            iconInfoResponse.Formats,
            collectionId,
            IconViewModel.EditColor ?? IoC.Get<IThemeService>().BlackColor);

    public static UserIconViewModel CreatePreview(IconsCollectionsIconInfoResponse iconInfoResponse,
        string collectionId) =>
        new(iconInfoResponse.Id,
            iconInfoResponse.Name,
            iconInfoResponse.IsUserSource,
            iconInfoResponse.IsFree,
            iconInfoResponse.IsColor,
            iconInfoResponse.Url,
            iconInfoResponse.Platform,
            iconInfoResponse.Formats,
            collectionId,
            IoC.Get<IThemeService>().BlackColor);

    private int _previewSize = 48;
    /// <summary>
    /// Auth token captured at construction; previews are loaded only while it still matches the
    /// current token.
    /// </summary>
    private readonly string _ownerToken = IoC.Get<IAuthService>().Token;

    /// <summary>
    /// A decoded preview counts as current only while its pixel size reaches _previewSize, so
    /// raising the size makes it stale.
    /// </summary>
    protected override bool HasCurrentPreview =>
        Preview is IconPngPreview jpg &&
        jpg.PixelSize >= _previewSize;

    /// <summary>
    /// A null IsColor counts as multicolor.
    /// </summary>
    public bool IsMulticolor => Model.IsColor ?? true;

    public string Platform => Model.Platform;

    private UserIconViewModel(string id, string name, bool isUserSource, bool isFree, bool? isColor, string url,
        string platform, string[] formats, string collectionId,
        SKColor color)
        : base(new UserIconData(id, name, isUserSource, isFree, url, platform, formats, collectionId))
    {
        // For these two platform codes IsColor is forced to false, so the icon is tinted on
        // download; other platforms keep the response value.
        Model.IsColor = platform is "m_two_tone" or "plumpy" ? false : isColor;
        LicenseVerification();

        ExportSize = 40;
        UpdateColor(color);
        // The rename task is discarded; UpdateName logs its own failures.
        RenameViewModel = new RenameViewModel(p => _ = UpdateName(p)) { NameValue = name };
    }

    public RenameViewModel RenameViewModel { get; }

    public SKColor Color { get; private set; }

    public int RenderSize => 40;

    public int ExportSize { get; private set; }

    public bool IsExportable { get; private set; }

    public void ChangeExportSize(int size)
    {
        ExportSize = size;
        Dispatcher.Run(() => RaisePropertyChanged(nameof(ExportSize)));
    }

    public Task<Stream> LoadSource(CancellationToken token) => base.LoadSource(token);

    protected override void OnClick()
    {
    }

    protected override void OnDoubleClick()
    {
    }

    protected override async Task<Stream> OnLoadSource(CancellationToken token) =>
        (await Client.DownloadIconSvgAsync(Id, token)).OpenStream();

    protected override async Task<Stream> OnLoadPreviewAsync(CancellationToken token)
    {
        if (!string.Equals(_ownerToken, IoC.Get<IAuthService>().Token, StringComparison.Ordinal))
            return null;

        IconDownload download = await Client.GetIconPreviewPngAsync(Id, _previewSize, token);

        // Checked again after the await, since the token may change while the download runs.
        if (!string.Equals(_ownerToken, IoC.Get<IAuthService>().Token, StringComparison.Ordinal))
            return null;
        
        return download.OpenStream();
    }

    protected override Task<object> CreatePreview(Stream stream) =>
        Task.FromResult<object>(IconPngPreview.Decode(stream));

    public async Task LoadPreviewAsync(int pixelSize, CancellationToken token)
    {
        // Never shrinks: requests of 96 then 32 keep 96.
        _previewSize = Math.Max(_previewSize, pixelSize);
        await base.UpdateContent(token);
    }

    public async Task<byte[]> DownloadPngAsync(int pixelSize, SKColor color, CancellationToken token)
    {
        // Color is sent as RRGGBB hex without alpha; for example, red 255, green 0, blue 128 gives
        // FF0080. Multicolor icons send null.
        IconDownload download = await Client.DownloadIconPngAsync(Id, pixelSize,
            IsMulticolor
                ? null
                : $"{color.Red:X2}{color.Green:X2}{color.Blue:X2}", token);

        // Alpha is applied locally to the downloaded bytes; multicolor icons stay fully opaque at
        // 255.
        return IconPngPreview.ApplyAlpha(download.Data, IsMulticolor ? (byte)255 : color.Alpha);
    }

    public async Task UpdateName(string name)
    {
        // The same name is a no-op; the title changes only after the server accepts the update,
        // and errors are logged rather than thrown.
        if (Equals(name, Model.Title))
            return;
        try
        {
            var request = new IconsCollectionsUpdateIconRequest(Model.CollectionId, Id, name, 0);
            if (await Client.UpdateIcon(request, CancellationToken.None))
            {
                Model.Title = name;
                RaisePropertyChanged(nameof(Title));
            }
        }
        catch (Exception e)
        {
            Logger.Log($"Update name: {e}");
        }
    }

    public void UpdateColor(SKColor color)
    {
        Color = color;
        Dispatcher.Run(() => RaisePropertyChanged(nameof(Color)));
    }

    protected override bool UpdatePurchase()
    {
        bool hasPurchase = IoC.Get<IPurchaseClient>().HasPurchase(SubscriptionType.VectorIcons, Id);
        // Exportable when purchased, under an active assets license, or free, but only the
        // purchase result is returned.
        IsExportable = hasPurchase || IoC.Get<ILicenseService>().AssetsLicense.Active || Model.Free;
        Dispatcher.Run(() => RaisePropertyChanged(nameof(IsExportable)));
        return hasPurchase;
    }

    public bool CanDelete() => true;

    public async Task Delete()
    {
        try
        {
            if (await Client.DeleteIcon(Model.CollectionId, Id, CancellationToken.None))
            {
                // The message carries the collection id and this instance.
                Messenger.Default.Send(new IconsCollectionsDeleteIconMessage(Model.CollectionId, this));
                BasicAnalytics.Default.Custom("delete_icons_from_collection");
            }
        }
        catch (Exception e)
        {
            Logger.Log($"Delete icon: {e}");
        }
    }
}
