/*
 * Connects the app's copy and paste to the Avalonia system clipboard, which it finds lazily
 * through the running application's top level. Copied layers stay in memory as weak references in
 * _layers. The system clipboard gets only a marker format, and TryGetCopiedLunacyLayers later
 * matches that marker against the stored references; SetText and SetImage clear those references.
 * Reads of images, files and text run on the UI thread, try platform-specific format names in a
 * fixed priority order, and log failures instead of throwing. A pasted image is handed to the
 * current document's image cache.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Lunacy.Abstract;
using Lunacy.Base;
using Lunacy.Clipboard.Windows;
using Lunacy.DTO;
using Lunacy.Gdf;
using Lunacy.Gdf.Abstract;
using Lunacy.Gdf.Services;
using Lunacy.Imaging;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Lunacy.RenderBase;
using Lunacy.Stubs;
using Lunacy.Threading;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using IDispatcher = Lunacy.Threading.IDispatcher;

namespace Lunacy.Services;

public class ElrevoClipboardService : IClipboardService
{
    private const string FileNamesDataType = "Files";
    private const string EmbedSourceDataType = "Embed Source";
    private const string SkiaImageDataType = "SkImage";
    private const string MacOsTiffImage = "public.tiff";
    private const string MacOsPngImage = "public.png";
    private const string LinuxImage = "image/png";
    private const string MacOsFileNames = "NSFilenamesPboardType";
    private const string LinuxFileNames = "text/uri-list";
    /// <summary>
    /// Either this name or the "LunacyData" application format tells TryGetCopiedLunacyLayers that
    /// the clipboard holds layers copied here.
    /// </summary>
    private const string LunacyClipboardFormat = "Lunacy 9FD2E98E-B49C-43D8-A930-1C1E3A578F8A";
    /// <summary>
    /// If the clipboard lists any of these three names, GetImage reads the image through the native
    /// Windows bitmap reader instead of asking the clipboard for raw bytes.
    /// </summary>
    private const string CF_BITMAP = "Unknown_Format_2";
    private const string CF_DIB = "Unknown_Format_8";
    private const string CF_DIBV5 = "Unknown_Format_17";

    private readonly IDispatcher _dispatcher;

    /// <summary>
    /// Weak references, so a pending copy does not keep deleted layers alive; null means no layer
    /// copy is current.
    /// </summary>
    private WeakReference<Layer>[]? _layers;
    private PasteSourceOperation _pasteSourceOperation;

    /// <summary>
    /// These properties are only stored here; nothing in this class reads them.
    /// </summary>
    public PrototypingPrototype PrototypingPrototype { get; set; }
    public AutoLayoutPrototype AutoLayoutPrototype { get; set; }
    public ILayoutGuide[] Layouts { get; set; } = [];
    public IStyle[] StylePrototypes { get; set; } = [];
    public Layer CopiedStyle { get; set; }
    public DocumentInfo[] MovingCloudDocuments { get; set; } = [];

    private IClipboard? _clipboard = null;

    private IClipboard? Clipboard
    {
        get
        {
            // Once a clipboard has been found it is cached, but a null result is not, so a call
            // made before the main window or view exists tries again next time.
            if (_clipboard != null)
                return _clipboard;

            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && desktop.MainWindow is { } mainWindow)
            {
                return _clipboard = mainWindow.Clipboard;
            }

            if (Application.Current?.ApplicationLifetime is ISingleViewApplicationLifetime single && single.MainView is { } mainView)
            {
                return _clipboard = TopLevel.GetTopLevel(mainView)?.Clipboard;
            }

            return null;
        }
    }

    public ElrevoClipboardService(IDispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public void SetText(string text)
    {
        if (text is null) return;
        // Drops any layer copy, so the marker check in TryGetCopiedLunacyLayers cannot pair old
        // layers with the new text.
        _layers = null;
        _dispatcher.Run(() =>
        {
            try
            {
                Clipboard.SetTextAsync(text);
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        });
    }

    public async Task<string> GetText()
    {
        return await Dispatcher.UIThread.InvokeAsync<string>(async () =>
        {
            var clipboard = Clipboard;
            // Yields null when no top level is available yet, instead of throwing.
            return clipboard is null ? null : await clipboard.TryGetTextAsync();
        });
    }


    public async Task<CachedImage?> GetImage()
    {
        var result = await Dispatcher.UIThread.InvokeAsync<(byte[]?, bool)>(async () =>
        {
            byte[]? imageBytes = null;
            var isTiff = false;
            try
            {
                // Embed Source bytes are read first, then SkImage, then the first matching format
                // in the order the clipboard lists them.
                var clipboardDataType = await GetClipboardDataType();
                if (clipboardDataType == ClipboardDataType.Embed)
                {
                    imageBytes = (await Clipboard.GetDataAsync(EmbedSourceDataType)) as byte[];
                }
                var dataTypes = await Clipboard.GetFormatsAsync();
                if (dataTypes == null)
                    return (null, false);
                Logger.Log("formats:" + string.Join(',', dataTypes), LogStatus.Info, "CopyPaste  ");

                // SkImage is the fallback format SetImage writes on platforms that
                // GetPlatformImageFormat does not recognise.
                if (imageBytes is null && dataTypes.Any(dataType => dataType == SkiaImageDataType))
                {
                    imageBytes = (await Clipboard.GetDataAsync(SkiaImageDataType)) as byte[];
                }

                if (imageBytes is null)
                {
                    foreach (var dataType in dataTypes)
                    {
                        if(OperatingSystem.IsWindows())
                        {
                            if (dataType is CF_BITMAP or CF_DIB or CF_DIBV5)
                            {
                                // The decoded bitmap is saved into a stream so that every branch
                                // hands the cache a byte array; the loop stops on the first bitmap
                                // format even if decoding gives nothing.
                                var image = await ClipboardStaticBase<ClipboardHandleAvalonia, Bitmap>.GetImageAsync();
                                if (image is not null)
                                {
                                    using var stream = new MemoryStream();
                                    image.Save(stream, 100);
                                    imageBytes = stream.ToArray();
                                }
                                break;
                            }
                        }

                        if (dataType is "PNG" or LinuxImage or MacOsPngImage)
                        {
                            imageBytes = (await Clipboard.GetDataAsync(dataType)) as byte[];
                            break;
                        }

                        // The TIFF flag is carried out of the UI-thread lambda so the cache gets a
                        // ".tiff" hint; for the other formats it receives null.
                        if (dataType is MacOsTiffImage)
                        {
                            imageBytes = (await Clipboard.GetDataAsync(dataType)) as byte[];
                            isTiff = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }

            return (imageBytes, isTiff);
        });

        // Result is null when no format matched, reading failed, or no document is open.
        if (result.Item1 is not { } imageBytes)
            return null;

        if (((IGdfTabsService)IoC.Get<ITabsService>()).CurrentDoc?.ImageCache is not { } imageCacheService)
            return null;
        // The cache work runs off the UI thread, after the clipboard has been read on it.
        return await Task.Run(() => imageCacheService.Add(ImageSourceType.CLIPBOARD, new MemoryStream(imageBytes), result.Item2 ? ".tiff" : null));
    }

    public async Task<IFileContentSource[]> GetFileSource()
    {
        var source = new List<IFileContentSource>();

        // The three sources add to the same list, so an exception partway still returns the paths
        // collected before it.
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            try
            {
                var dataTypes = await Clipboard.GetFormatsAsync();
                if (dataTypes is null)
                    return;

                //检查 MacOS 文件路径。
                if (dataTypes.Contains(MacOsFileNames) && await Clipboard.GetDataAsync(MacOsFileNames) is byte[] macOsData)
                {
                    var dataText = Encoding.UTF8.GetString(macOsData);
                    // The macOS data is a property-list XML document listing the paths.
                    var paths = GetFilePathsFromNsArray(dataText);
                    source.AddRange(paths.Select(p => new GdfFileSource(p)));
                }
                //检查 Linux 文件路径。
                if (dataTypes.Contains(LinuxFileNames) && await Clipboard.GetDataAsync(LinuxFileNames) is byte[] linuxData)
                {
                    var dataText = Encoding.UTF8.GetString(linuxData);
                    var paths = GetFilePathsFromUrisList(dataText);
                    // On Linux each path is URI-unescaped again here, after
                    // GetFilePathsFromUrisList has already unescaped it.
                    source.AddRange(paths.Select(path => OperatingSystem.IsLinux() ? new GdfFileSource(Uri.UnescapeDataString(path)) : new GdfFileSource(path)));
                }
                //检查标准文件路径
                if (dataTypes.Contains(FileNamesDataType))
                {
                    //Windows平台使用
                    var data = await Clipboard.GetDataAsync(FileNamesDataType);
                    // On Windows the data arrives as storage items; each is passed to the sandbox
                    // service's SaveBookmark before its local path is taken.
                    if (data is IEnumerable<IStorageItem> storageItems)
                    {
                        foreach (var item in storageItems)
                        {
                            await IoC.Get<ISandboxService>().SaveBookmark(item);
                        }
                        source.AddRange(storageItems.Select(i => new GdfFileSource(i.Path.LocalPath)));
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        });
        return source.ToArray();
    }

    private IEnumerable<string> GetFilePathsFromUrisList(string data)
    {
        if (string.IsNullOrWhiteSpace(data))
            yield break;

        // Lines are split on CRLF and blank entries dropped, so a trailing separator adds no empty
        // path.
        var lines = data.Split("\r\n").Where(u => !string.IsNullOrEmpty(u));
        foreach (var line in lines)
        {
            var uri = new Uri(line);
            yield return OperatingSystem.IsLinux() ? Uri.UnescapeDataString(uri.AbsolutePath) : uri.AbsolutePath;
        }
    }

    private IEnumerable<string> GetFilePathsFromNsArray(string xmlText)
    {
        var xmlDocument = new XmlDocument();
        // Also lazy: the XML is parsed only when the caller starts enumerating, and each string
        // element directly under /plist/array yields one path.
        xmlDocument.LoadXml(xmlText);
        var nodes = xmlDocument.DocumentElement?.SelectNodes("/plist/array/string");
        if (nodes is null)
            yield break;
        for (var i = 0; i < nodes.Count; i++)
        {
            var item = nodes[i];
            if(item is not null)
                yield return item.InnerText;
        }
    }

    /// <summary>
    /// async void, so any exception must be caught here; the caller cannot observe it.
    /// </summary>
    public async void SetImage(SKImage snapshot)
    {
        try
        {
            _layers = null;

            if (OperatingSystem.IsWindows())
            {
                // On Windows, PNG encoding runs on the GL thread after the GL context is ensured,
                // and the bytes go to the clipboard through WindowsBitmapSupport instead of
                // Avalonia.
                using var pngData = await GlThread.InvokeAsync(() =>
                {
                    IoC.Get<IGL>().EnsureContext();
                    return snapshot.Encode(SKEncodedImageFormat.Png, 100);
                });
                await WindowsBitmapSupport.SetBitmapToClipboard(pngData.ToArray());
                return;
            }

            // A null encoding result becomes an empty byte array.
            byte[] bytes = snapshot.ToPngBytes() ?? Array.Empty<byte>();
            await _dispatcher.Run(() =>
            {
                var dataTransfer = new DataTransfer();
                // The bytes are stored under the platform's own image format name, which GetImage
                // and GetClipboardDataType look for again when pasting.
                dataTransfer.Add(DataTransferItem.Create(DataFormat.CreateBytesPlatformFormat(GetPlatformImageFormat()), bytes));
                Clipboard.SetDataObjectAsync(dataTransfer);
            });
        }
        catch (Exception exception)
        {
            Logger.Log(exception);
        }
    }

    private static string GetPlatformImageFormat()
    {
        if (OperatingSystem.IsMacOS()) return MacOsPngImage;
        if (OperatingSystem.IsLinux()) return LinuxImage;
        if (OperatingSystem.IsWindows()) return "PNG";
        return SkiaImageDataType;
    }

    /// <summary>
    /// macOS expects a uniform type identifier for UTF-8 text; other platforms use Avalonia's
    /// "Text" name.
    /// </summary>
    private static string GetPlatformTextFormat()
    {
        //https://developer.apple.com/documentation/uniformtypeidentifiers/uttype-swift.static/utf8-plain-text
        //https://developer.apple.com/documentation/appkit/nspasteboard/pasteboardtype-swift.struct
        if (OperatingSystem.IsMacOS()) return "public.utf8-plain-text";
        return "Text";
    }

    public void SetLunacyLayers(Layer[] nodes, PasteSourceOperation pasteSourceOperation)
    {
        // An empty selection returns at once and leaves any earlier copy in place.
        if (nodes.Length == 0)
            return;
        _layers = nodes.Select(x => new WeakReference<Layer>(x)).ToArray();
        _pasteSourceOperation = pasteSourceOperation;
        _dispatcher.Run(async () =>
        {
            try
            {
                var dataTransfer = new DataTransfer();
                // Only a placeholder string goes to the system clipboard; the layers themselves
                // stay in _layers.
                dataTransfer.Add(DataTransferItem.Create(DataFormat.CreateStringApplicationFormat("LunacyData"), "Lunacy Data"));
                await Clipboard.SetDataObjectAsync(dataTransfer);
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        });
    }

    public Task<ClipboardLayerArg[]> GetLunacyLayersAsync(IDoc targetDocument)
    {
        return Task.FromResult(Array.Empty<ClipboardLayerArg>());
    }

    public void SetLunacyLayers(TextLayer textLayer, PasteSourceOperation pasteSourceOperation)
    {
        // A copied text layer is stored like any other layer for pasting within the app.
        _layers = [new WeakReference<Layer>(textLayer)];
        _pasteSourceOperation = pasteSourceOperation;

        _dispatcher.Run(async () =>
        {
            try
            {
                var dataTransfer = new DataTransfer();
                dataTransfer.Add(DataTransferItem.Create(DataFormat.CreateStringApplicationFormat("LunacyData"), "Lunacy Data"));
                // Its plain text is added under the platform text format, so other applications
                // can paste it as text.
                dataTransfer.Add(DataTransferItem.Create(DataFormat.CreateStringPlatformFormat(GetPlatformTextFormat()), textLayer.Text));
                await Clipboard.SetDataObjectAsync(dataTransfer);
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        });
    }

    public bool AddUngroupLayers(Guid groupId, Layer[] ungroupLayers)
    {
        return false;
    }



    public async Task<bool> IsPageInClipboard()
    {
        try
        {
            var dataTypes = await Clipboard.GetFormatsAsync();
            if (dataTypes is null)
                return false;
            // True only when exactly one live copied layer remains and it is an undisposed
            // PageLayer.
            return TryGetCopiedLunacyLayers(dataTypes, out var nodes)
                && nodes is { Length: 1 }
                && nodes[0] is PageLayer pageLayer
                && !pageLayer.IsDisposed;
        }
        catch (Exception e)
        {
            Logger.Log(e);
            return false;
        }
    }

    public async Task<ClipboardDataType> GetClipboardDataType()
    {
        if (Clipboard == null)
            return ClipboardDataType.None;

        try
        {
            var dataTypes = await Clipboard.GetFormatsAsync();
            if (dataTypes is null)
                return ClipboardDataType.None;

            // On Linux, text together with a URI list is treated as files, before image or marker
            // formats are checked.
            if (OperatingSystem.IsLinux() && dataTypes.Contains("Text") && dataTypes.Contains(LinuxFileNames))
                return ClipboardDataType.File;

            // Layers copied here take priority over images, files and text. For example, formats
            // "PNG" and "Files" give Image, because the image loop runs before the file loop.
            if (TryGetCopiedLunacyLayers(dataTypes, out _))
                return ClipboardDataType.Lunacy;

            foreach (var dataType in dataTypes)
            {
                if(dataType
                    is "PNG"
                    or SkiaImageDataType
                    or MacOsPngImage
                    or MacOsTiffImage
                    or LinuxImage
                    or CF_BITMAP or CF_DIB or CF_DIBV5)
                    return ClipboardDataType.Image;
            }
            foreach (var dataType in dataTypes)
            {
                if (dataType is MacOsFileNames or LinuxFileNames or FileNamesDataType)
                    return ClipboardDataType.File;
            }
            foreach (string dataType in dataTypes)
            {
                // Text is checked last, under Avalonia's text identifier, the macOS UTF-8 type, or
                // "UnicodeText".
                if (dataType == DataFormat.Text.Identifier || dataType is "public.utf8-plain-text" or "UnicodeText")
                    return ClipboardDataType.Text;
            }
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
        // Reached when no known format matches or an exception was logged.
        return ClipboardDataType.None;
    }

    private bool TryGetCopiedLunacyLayers(string[] formats, out Layer[]? nodes)
    {
        nodes = null;
        // Both conditions must hold: a marker format on the clipboard and a stored copy. Otherwise
        // the clipboard holds something other than layers copied here.
        if (formats.All(x => x != LunacyClipboardFormat && x != "LunacyData") || _layers == null)
            return false;
        // References whose layers were collected are dropped, then disposed and
        // component-generated layers. Example: three references, one collected and one disposed,
        // leave one node and return true.
        nodes = _layers.Select(x =>
            {
                if (!x.TryGetTarget(out var node))
                    return null;
                return node;
            })
            .WhereNotNull()
            .Where(node => node is { IsDisposed: false, IsComponentGenerated: false })
            .ToArray();
        // Returns false when every stored layer has been filtered out, even though the marker is
        // still present.
        return nodes.Length != 0;
    }
}
