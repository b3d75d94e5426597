using System.Xml.Linq;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Lunacy.Base;
using Lunacy.Common.Messages;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using Lunacy.License;
using Lunacy.Mvvm;
using Lunacy.Notifications;
using Lunacy.ViewModels;
using NewElrevo.Controls.Behaviors;
using NewElrevo.Export;
using NewElrevo.Settings;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.Assets;
using NewElrevo.ViewModels.Dialogs;
using NewElrevo.Views;
using SkiaSharp;

namespace NewElrevo.Tests.NewElrevo;

/// <summary>
/// The exports as the right side bar runs them: a selection in the workspace, the export panel's
/// format and size, Download (or a drag). The program's file dialogs answer with a folder of the test.
/// </summary>
public sealed class ExportTests : IDisposable
{
    private static WorkspaceViewModel Workspace => MainViewModel.Locator.WorkspaceViewModel;

    private static ExportSettings Settings => IoC.Get<ISettingsService>().Get(ElrevoSettings.Export);

    private readonly string _folder = Directory.CreateTempSubdirectory("NewElrevo.Export").FullName;
    private readonly IDialogService _dialogs = IoC.Get<IDialogService>();
    private readonly ChosenFolder _chosen;
    private readonly MainWindow _window = new();

    public ExportTests()
    {
        _chosen = new ChosenFolder(_folder);
        IoC.Global.Register<IDialogService>(_chosen);
        _window.Show();
    }

    /// <summary>Each test leaves the program's own file dialogs, and the program as it starts.</summary>
    public void Dispose()
    {
        IoC.Global.Register(_dialogs);
        _window.Close();
        Directory.Delete(_folder, true);
        MainWindowTests.Restore();
    }

    [AvaloniaTheory]
    [InlineData(".svg")]
    [InlineData(".png")]
    [InlineData(".pdf")]
    [InlineData(".ico")]
    public async Task AFreeIconExportsToAFileInEachFormat(string extension)
    {
        MainWindowTests.CloseToasts();
        var detail = await SelectIcons("Circle");
        Choose(detail.ExportViewModel, extension, 100);

        await Run(() => detail.DownloadCommand.Execute(null));

        var file = Path.Combine(_folder, "Circle" + extension);
        switch (extension)
        {
            case ".svg":
                Assert.Equal("100px", XDocument.Load(file).Root!.Attribute("width")!.Value);
                break;
            case ".png":
                Assert.Equal(new SKSizeI(100, 100), PngSize(file));
                break;
            case ".pdf":
                Assert.StartsWith("%PDF", File.ReadAllText(file));
                break;
            case ".ico":
                // ICONDIR: the count at byte 4, then a 16-byte entry per image starting with its width.
                var ico = File.ReadAllBytes(file);
                Assert.Equal([16, 32, 48, 64, 100], Enumerable.Range(0, ico[4]).Select(i => (int)ico[6 + 16 * i]));
                break;
        }

        await WaitUntil(() => IoC.Get<ToastViewModel>().Toast is ActionToast { ActionText: "Open file location" });
    }

    [AvaloniaFact]
    public async Task SeveralIconsExportToAFolderAndCancelStopsTheBatch()
    {
        var detail = await SelectIcons("Circle", "Square", "Star", "Heart");
        Choose(detail.ExportViewModel, ".png", 50);

        await Run(() => detail.DownloadCommand.Execute(null));
        Assert.Equal(["Circle.png", "Heart.png", "Square.png", "Star.png"], Directory.GetFiles(_folder).Select(Path.GetFileName).Order());
        Assert.All(Directory.GetFiles(_folder), p => Assert.Equal(new SKSizeI(50, 50), PngSize(p)));

        // Cancel once the first file is written: the rest are not.
        var progress = IoC.Get<ExportProgressViewModel>();
        void CancelAfterOne(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(progress.Value) && progress.Value == 1)
                progress.CancelCommand.Execute(null);
        }
        foreach (var file in Directory.GetFiles(_folder))
            File.Delete(file);
        progress.PropertyChanged += CancelAfterOne;
        try
        {
            await Run(() => detail.DownloadCommand.Execute(null));
        }
        finally
        {
            progress.PropertyChanged -= CancelAfterOne;
        }
        Assert.Single(Directory.GetFiles(_folder));
        Assert.Equal(ProcessState.Canceled, progress.State);
    }

    [AvaloniaFact]
    public async Task APaidIconStopsAtThePaywallUnpaidWhileItsFreeSizeExports()
    {
        var detail = await SelectIcons("Arrow Up");
        Choose(detail.ExportViewModel, ".png", 500);

        detail.DownloadCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.IsType<PayWallUnlockViewModel>(MainViewModel.Locator.Dialog.Content);
        Assert.Equal(0, _chosen.Asked);
        MainViewModel.Locator.CloseDialogCommand.Execute(null);

        Choose(detail.ExportViewModel, ".png", 100);
        await Run(() => detail.DownloadCommand.Execute(null));
        Assert.Equal(new SKSizeI(100, 100), PngSize(Path.Combine(_folder, "Arrow Up.png")));
    }

    [AvaloniaFact]
    public async Task TheChosenFormatAndSizeAreKeptAcrossListsAndSelections()
    {
        var detail = await SelectIcons("Circle");
        Choose(detail.ExportViewModel, ".ico", 100);
        Messenger.Default.Send(new IconsNavigationMessage("ios", "arrows"));
        var icons = await SelectIcons("Heart");
        Assert.Equal((".ico", 100), (icons.ExportViewModel.SelectedGenerator.FileExtension, icons.ExportViewModel.SelectedSize.Width));
        Assert.Equal((".ico", "100"), (Settings.IconFormat, Settings.IconSize));

        Workspace.SelectedAsset = Workspace.PhotosAsset;
        var photos = Workspace.PhotosAsset;
        await Select(() => photos.Photos.Model.Collection.OfType<PhotoViewModel>().Where(p => p.Title == "Beach Sunset"));
        Choose(photos.DetailViewModel.ExportViewModel, ".png", 120);
        await Select(() => photos.Photos.Model.Collection.OfType<PhotoViewModel>().Where(p => p.Title == "Forest Path"));
        Assert.Equal(120, photos.DetailViewModel.ExportViewModel.SelectedSize.Width);
    }

    [AvaloniaFact]
    public async Task DraggedIconsAreTempFilesFilledBeforeTheDrop()
    {
        var detail = await SelectIcons("Heart");
        Choose(detail.ExportViewModel, ".svg", 50);

        // What a drag of the grid hands on.
        var file = Assert.Single((await WorkspaceSelectorDoDrop.Instance.GetDataObject(_window.StorageProvider)).TryGetFiles()!).Path.LocalPath;

        Assert.Equal("50px", XDocument.Load(file).Root!.Attribute("width")!.Value);
        File.Delete(file);
    }

    [AvaloniaFact]
    public async Task PhotosAndIllustrationsExportAsPngOfTheChosenSizeAndSvgWhenSignedIn()
    {
        Workspace.SelectedAsset = Workspace.PhotosAsset;
        var photos = Workspace.PhotosAsset;
        await Select(() => photos.Photos.Model.Collection.OfType<PhotoViewModel>().Where(p => p.Title == "Beach Sunset"));
        Choose(photos.DetailViewModel.ExportViewModel, ".png", 240);
        await Run(() => photos.DetailViewModel.DownloadCommand.Execute(null));
        Assert.Equal(new SKSizeI(240, 160), PngSize(Path.Combine(_folder, "Beach Sunset.png")));

        var auth = IoC.Get<IAuthService>();
        await auth.Register("export@example.com", "secret123", false);
        Assert.True((await auth.Login("export@example.com", "secret123")).Success);
        Workspace.SelectedAsset = Workspace.IllustrationsAsset;
        var illustrations = Workspace.IllustrationsAsset;
        var export = illustrations.DetailViewModel.ExportViewModel;
        await Select(() => illustrations.Illustrations.Model.Collection.OfType<IllustrationViewModel>().Where(p => p.Title == "Mountain Lake"));
        // The SVG is offered once the illustration's formats are loaded for the signed-in account.
        await WaitUntil(() => export.Generators.Any(p => p.FileExtension == ".svg"));

        Choose(export, ".png", 800);
        await Run(() => illustrations.DetailViewModel.DownloadCommand.Execute(null));
        Assert.Equal(new SKSizeI(800, 600), PngSize(Path.Combine(_folder, "Mountain Lake.png")));

        Choose(export, ".svg", 800);
        await Run(() => illustrations.DetailViewModel.DownloadCommand.Execute(null));
        Assert.Equal("svg", XDocument.Load(Path.Combine(_folder, "Mountain Lake.svg")).Root!.Name.LocalName);
    }

    /// <summary>Opens the icons of every category of iOS 7 and selects those of the titles.</summary>
    private static async Task<IconsDetailViewModel> SelectIcons(params string[] titles)
    {
        Workspace.SelectedAsset = Workspace.IconsAsset;
        var icons = Workspace.IconsAsset.Icons.Model;
        var detail = Workspace.IconsAsset.DetailViewModel;
        // Asked again until it holds: the page's first opening navigates to its saved style too. The
        // style's sizes are listed once its navigation is done.
        await WaitUntil(() =>
        {
            if (icons.Navigation.GetPlatformCode() != "ios" || icons.Navigation.SelectedCategory?.Code != "custom_all")
                Messenger.Default.Send(new IconsNavigationMessage("ios", "custom_all"));
            return detail.ExportViewModel.Sizes.Any(p => p?.Width == 500);
        });
        await Select(() =>
        {
            var found = icons.Collection.OfType<IconSubcategoryViewModel>().SelectMany(p => p.Collection)
                .Where(p => p.Platform == "ios" && titles.Contains(p.Title)).DistinctBy(p => p.Title).ToArray();
            return found.Length == titles.Length ? found : [];
        });
        return detail;
    }

    /// <summary>
    /// Selects the elements once listed, again whenever a new list of the page clears the selection,
    /// until it has held for a second; the export panel takes it (and its saved format and size).
    /// </summary>
    private static async Task Select(Func<IEnumerable<object>> elements)
    {
        var selector = IoC.Get<IWorkspaceSelector>();
        selector.Collection.Clear();
        var since = DateTime.UtcNow;
        await WaitUntil(() =>
        {
            if (selector.Collection.Count == 0)
            {
                since = DateTime.UtcNow;
                foreach (var element in elements())
                    selector.Collection.Add(element);
            }
            return DateTime.UtcNow - since > TimeSpan.FromSeconds(1);
        });
    }

    /// <summary>Picks a format and the listed size of that width, as the export panel's lists do.</summary>
    private static void Choose(AssetExportViewModelBase export, string extension, int width)
    {
        export.SelectedGenerator = export.Generators.First(p => p.FileExtension == extension);
        // The last of that width: a photo's free preview comes first and may have the same width.
        export.SelectedSize = export.Sizes.Last(p => p?.Width == width);
    }

    /// <summary>Starts an export and waits until the exchange reports it done.</summary>
    private static async Task Run(Action start)
    {
        var done = false;
        void OnCompleted(object? sender, EventArgs e) => done = true;
        IoC.Get<IExchangeService>().Completed += OnCompleted;
        try
        {
            start();
            await WaitUntil(() => done);
        }
        finally
        {
            IoC.Get<IExchangeService>().Completed -= OnCompleted;
        }
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        for (var end = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < end; await Task.Delay(20))
        {
            Dispatcher.UIThread.RunJobs();
            if (condition())
                return;
        }

        Assert.Fail("Timed out");
    }

    private static SKSizeI PngSize(string file)
    {
        using var codec = SKCodec.Create(file);
        Assert.Equal(SKEncodedImageFormat.Png, codec.EncodedFormat);
        return codec.Info.Size;
    }

    /// <summary>The file dialogs: every save goes to the folder under its suggested name.</summary>
    private sealed class ChosenFolder(string folder) : IDialogService
    {
        public int Asked { get; private set; }

        public Task<DialogPath?> SaveAsync(string fileName, string[] extensions)
        {
            Asked++;
            return Task.FromResult<DialogPath?>(new DialogPath(Path.Combine(folder, fileName + extensions[0])));
        }

        public Task<DialogPath?> SelectFolderAsync()
        {
            Asked++;
            return Task.FromResult<DialogPath?>(new DialogPath(folder));
        }

        public Task<DialogPath[]?> OpenFilesAsync(string[] extensions) => Task.FromResult<DialogPath[]?>(null);
    }
}
