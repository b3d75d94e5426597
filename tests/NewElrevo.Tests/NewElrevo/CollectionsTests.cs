/*
 * Covers icon collections: creating, renaming, deleting, sharing, adding by menu and by drag and
 * drop, file import, paste, export, the thousand-icon cap, and reloading when the account changes.
 * Each test signs a fresh account in through Register and waits for the reload message and for
 * loading to stop. It then drives commands or a headless MainWindow and checks the result both in
 * the view models and by fetching the collection from the server through the collections client.
 * The file's own WaitUntil runs the UI dispatcher's queued jobs every 10 ms and fails after 20
 * seconds; Wait builds on it to get task results.
 */
using System.Collections.ObjectModel;
using System.Net;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Lunacy.Abstract;
using Lunacy.Base;
using Lunacy.Controls;
using Lunacy.DTO.Icons;
using Lunacy.Gdf.Abstract;
using Lunacy.Input;
using Lunacy.License;
using Lunacy.Mvvm;
using Lunacy.Notifications;
using Lunacy.Services;
using Lunacy.ViewModels;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.Account;
using NewElrevo.ViewModels.Assets;
using NewElrevo.Views;
using Command = NewElrevo.Commands.Commands;

namespace NewElrevo.Tests.NewElrevo;

/// <summary>
/// The collections jobs through the program's own view models and commands, as the side bar and the
/// grid's menus call them, and its main window where a name is typed or a drop made, each test
/// signed in to an account of its own on the stand-in.
/// </summary>
public class CollectionsTests : IDisposable
{
    /// <summary>
    /// A small SVG used as the content of files written for import and of add-icon requests.
    /// </summary>
    private const string Dot = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 10 10"><circle cx="5" cy="5" r="4"/></svg>""";

    private static IAuthService Auth => IoC.Get<IAuthService>();

    private static IconsCollectionsViewModel Collections => MainViewModel.Locator.WorkspaceViewModel.IconsAsset.IconsCollections.Model;

    /// <summary>
    /// The side bar's collections, newest first, which Create relies on when it returns List[0].
    /// </summary>
    private static ObservableCollection<IconsCollectionViewModel> List => Collections.IconsCollections;

    /// <summary>Each test leaves the program as it starts: signed out, on the icons page.</summary>
    public void Dispose() => MainWindowTests.Restore();

    [AvaloniaFact]
    public void CreatingLoggedOutOpensTheAccountDialog()
    {
        // Run asserts CanExecute first, so the command must be enabled while signed out. It opens
        // the account dialog and creates nothing.
        Run(Command.CreateIconsCollections, null);

        Assert.IsType<AccountViewModel>(MainViewModel.Locator.Dialog.Content);
        Assert.Empty(List);
    }

    [AvaloniaFact]
    public void CreateMakesACollectionOfTheSelectionAtTheTop()
    {
        SignIn();
        var empty = Create();
        var filled = Create(Icon("ios-circle", "Circle"), Icon("ios-star", "Star"));

        // New collections are named by count and go to the top, so the second one made is listed
        // first.
        Assert.Equal(["Collection 2", "Collection 1"], List.Select(p => p.Name));
        // IconsCount is a string: the number of icons, or "Empty" when there are none.
        Assert.Equal(("2", "Empty"), (filled.IconsCount, empty.IconsCount));
        // Server reads the collection back, so the icon ids are checked where they are stored, in
        // selection order.
        Assert.Equal(["ios-circle", "ios-star"], Server(filled.Id).Icons.Select(p => p.Id));
    }

    [AvaloniaFact]
    public void RenameInPlaceRenamesTheCollection() => InWindow(window =>
    {
        SignIn();
        var collection = Create();

        Rename(window, collection, "Weather");

        // This file's WaitUntil fails by assertion when it times out, so it needs no Assert.True
        // around it.
        WaitUntil(() => collection.Name == "Weather");
        Assert.Equal("Weather", Server(collection.Id).Name);
    });

    [AvaloniaFact]
    public void DeleteRemovesTheCollection()
    {
        SignIn();
        var collection = Create();

        Run(Command.Delete, collection);

        WaitUntil(() => List.Count == 0);
        // Fetching a deleted id fails. The HttpRequestException inside the task's
        // AggregateException carries the 404.
        var gone = Client.GetCollection(new(collection.Id, false, false, false, false), CancellationToken.None);
        // Polled on IsCompleted instead of using Wait, so the faulted task can be inspected rather
        // than rethrowing.
        WaitUntil(() => gone.IsCompleted);
        Assert.Equal(HttpStatusCode.NotFound, (gone.Exception?.InnerException as HttpRequestException)?.StatusCode);
    }

    [AvaloniaFact]
    public void CopyLinkSharesTheCollection()
    {
        // Earlier toasts are closed, so the toast checked next can only come from this copy.
        MainWindowTests.CloseToasts();
        SignIn();
        var collection = Create();

        collection.CopyLinkCommand.Execute(null);

        WaitUntil(() => IoC.Get<IToastService>() is ToastViewModel { Toast.Text: "Link Copied!" });
        // The list query's result must hold just this collection's id, the one now shared by its
        // link.
        var shared = Wait(Client.GetCollections(new(0, 0, null, false, false, 0, false, true), CancellationToken.None));
        Assert.Equal([collection.Id], shared.Docs.Select(p => p.Id));
    }

    [AvaloniaFact]
    public void AddToCollectionMenuAddsTheSelection()
    {
        SignIn();
        var collection = Create();
        Select(Icon("ios-circle", "Circle"), Icon("ios-square", "Square"));

        // The menu item is found by its header, which equals the collection's name, and run with
        // its own parameter as a menu click would.
        var item = MainViewModel.Locator.WorkspaceViewModel.IconsAsset.IconsCollections.IconsCollectionMenuViewModel.Items
            .Single(p => p.Header == collection.Name);
        item.Command!.Execute(item.CommandParameter);

        WaitUntil(() => collection.IconsCount == "2");
        Assert.Equal(["ios-circle", "ios-square"], Server(collection.Id).Icons.Select(p => p.Id));
    }

    [AvaloniaFact]
    public void DroppingTheSelectionOnACollectionAddsIt() => InWindow(window =>
    {
        SignIn();
        var collection = Create();
        Select(Icon("ios-star", "Star"));

        // The program's own drag carries a DataTransfer: the selection is dropped.
        Drop(window, collection, (at, type) => window.DragDrop(at, type, new DataTransfer(), DragDropEffects.Copy, RawInputModifiers.None));

        // The DataTransfer sent carries no items, yet the starred icon arrives, so the drop takes
        // the current selection.
        WaitUntil(() => collection.IconsCount == "1");
        Assert.Equal(["ios-star"], Server(collection.Id).Icons.Select(p => p.Id));
    });

    [AvaloniaFact]
    public void DroppingFilesImportsTheSvgFilesOnly() => InWindow(window =>
    {
        MainWindowTests.CloseToasts();
        SignIn();
        var collection = Create();
        // Files go into a new temp folder, so names do not clash with other runs.
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "dot.svg"), Dot);
        File.WriteAllText(Path.Combine(folder, "note.txt"), "not an icon");

        // Files from another program.
#pragma warning disable CS0618
        var files = new DataObject();
        files.Set(DataFormats.FileNames, new[] { Path.Combine(folder, "dot.svg"), Path.Combine(folder, "note.txt") });
        Drop(window, collection, (at, type) => window.DragDrop(at, type, files, DragDropEffects.Copy, RawInputModifiers.None));
#pragma warning restore CS0618

        // The text file is refused with a toast that names it; only the SVG goes in.
        WaitUntil(() => IoC.Get<IToastService>() is ToastViewModel { Toast.Text: "note.txt not added: collections take SVG files only" });
        WaitUntil(() => collection.IconsCount == "1");
        // The imported icon is a user source, named after its file without the extension.
        Assert.Equal([(true, "dot")], Server(collection.Id).Icons.Select(p => (p.IsUserSource, p.Name)));
    });

    [AvaloniaFact]
    public void AddIconsImportsTheChosenSvgFiles()
    {
        SignIn();
        var collection = Create();
        var other = Create();
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "peak.svg");
        File.WriteAllText(file, Dot);

        // Chosen answers the open-files dialog with the one file. The program's own dialog service
        // is registered again afterwards.
        WithDialogs(new Chosen([file]), () =>
        {
            // The side bar's "Add icons", each collection's menu item asked whether it can run.
            Assert.True(collection.ImportCommand.CanExecute(null));
            // The other collection's command is also enabled. It is checked but not run, and it
            // stays Empty below.
            Assert.True(other.ImportCommand.CanExecute(null));
            collection.ImportCommand.Execute(null);
            WaitUntil(() => collection.IconsCount == "1");
        });

        Assert.Equal(["peak"], Server(collection.Id).Icons.Select(p => p.Name));
        Assert.Equal("Empty", other.IconsCount);
    }

    [AvaloniaFact]
    public void CopiedIconsArePastedIntoTheOpenCollection()
    {
        SignIn();
        var collection = Create();
        Select(Icon("ios-circle", "Circle"), Icon("ios-square", "Square"));
        Run(Command.Copy, null);

        Open(collection);
        Run(Command.Paste, null);

        // Both the side bar entry's count and the open collection's grid must reach two items.
        WaitUntil(() => collection.IconsCount == "2" && Collections.Collection.Count == 2);
        Assert.Equal(["ios-circle", "ios-square"], Server(collection.Id).Icons.Select(p => p.Id));
    }

    [AvaloniaFact]
    public void RenameInPlaceRenamesAnIconOfTheOpenCollection() => InWindow(window =>
    {
        SignIn();
        var collection = Create(Icon("ios-circle", "Circle"));
        Open(collection);
        WaitUntil(() => Collections.Collection.Count == 1);
        // Items of an open collection are UserIconViewModel, so the cast holds here.
        var icon = (UserIconViewModel)Collections.Collection[0];

        Rename(window, icon, "Ring");

        WaitUntil(() => icon.Title == "Ring");
        Assert.Equal(["Ring"], Server(collection.Id).Icons.Select(p => p.Name));
    });

    [AvaloniaFact]
    public void DeleteRemovesAnIconOfTheOpenCollection()
    {
        SignIn();
        var collection = Create(Icon("ios-circle", "Circle"), Icon("ios-star", "Star"));
        Open(collection);
        WaitUntil(() => Collections.Collection.Count == 2);

        // Delete with an icon as its parameter removes that icon from the open collection, not the
        // collection itself.
        Run(Command.Delete, Collections.Collection.OfType<UserIconViewModel>().Single(p => p.Id == "ios-star"));

        WaitUntil(() => Collections.Collection.Count == 1 && collection.IconsCount == "1");
        Assert.Equal(["ios-circle"], Server(collection.Id).Icons.Select(p => p.Id));
    }

    [AvaloniaFact]
    public void ExportWritesTheCollectionsIconsToTheChosenFolder()
    {
        SignIn();
        var collection = Create(Icon("ios-circle", "Circle"), Icon("ios-square", "Square"));
        var folder = Directory.CreateTempSubdirectory().FullName;

        WithDialogs(new Chosen([folder]), () =>
        {
            // The side bar's "Export Collection...": free icons are written as SVG.
            Assert.True(collection.ExportCommand.CanExecute(null));
            collection.ExportCommand.Execute(null);
            WaitUntil(() => Directory.GetFiles(folder).Length == 2);
        });

        // File names come from the icon titles plus .svg. Order sorts them, because GetFiles
        // returns no fixed order.
        Assert.Equal(["Circle.svg", "Square.svg"], Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        Assert.StartsWith("<svg", File.ReadAllText(Path.Combine(folder, "Circle.svg")).TrimStart());

        // One icon goes to a file, named and typed as it is written, whatever the export panel's format.
        var single = Create(Icon("ios-star", "Star"));
        var panel = MainViewModel.Locator.WorkspaceViewModel.IconsAsset.DetailViewModel.ExportViewModel;
        var format = panel.SelectedGenerator;
        // Single fails unless there is exactly one .ico generator. The first choice is put back in
        // finally, because the panel is shared.
        panel.SelectedGenerator = panel.Generators.Single(p => p.FileExtension == ".ico");
        try
        {
            WithDialogs(new Chosen([folder]), () =>
            {
                single.ExportCommand.Execute(null);
                // Three files: the two written earlier plus Star.svg.
                WaitUntil(() => Directory.GetFiles(folder).Length == 3);
            });
        }
        finally
        {
            panel.SelectedGenerator = format;
        }
        Assert.StartsWith("<svg", File.ReadAllText(Path.Combine(folder, "Star.svg")).TrimStart());
    }

    [AvaloniaFact]
    public void ACollectionTakesAtMostAThousandIcons()
    {
        SignIn();
        // 1003 add-icon requests, three more than the cap.
        var dots = Enumerable.Range(0, 1003).Select(i => IconsCollectionViewModel.CreateAddIconRequest($"dot{i}", Dot)).ToArray();

        // Made with more: the first thousand.
        var made = Create(() => IconsCollectionViewModel.Create("Full", dots));
        // Nearly full: what is left is added; full: nothing.
        var nearly = Create(() => IconsCollectionViewModel.Create("Nearly", dots[..998]));
        // 998 plus 5 would be 1003, so only 2 are added to reach 1000; the single add after that
        // adds nothing.
        Wait(nearly.AddIcons(dots[..5]));
        Wait(nearly.AddIcons(dots[..1]));

        // IconsTotal on the server and IconsCount in the side bar both read 1000.
        Assert.Equal((1000, 1000), (Server(made.Id).IconsTotal, Server(nearly.Id).IconsTotal));
        Assert.Equal(("1000", "1000"), (made.IconsCount, nearly.IconsCount));
    }

    [AvaloniaFact]
    public void CollectionsReloadWhenTheAccountChanges()
    {
        var first = SignIn();
        var collection = Create();

        // A second SignIn switches to a new account, whose list is empty.
        SignIn();
        Assert.Empty(List);

        Reloaded(() => Auth.Logout());
        Assert.Empty(List);

        // Signing back in as the first account brings its one collection back.
        Reloaded(() => Wait(Auth.Login(first, "secret1")));
        Assert.Equal([collection.Id], List.Select(p => p.Id));

        // The kept account, signed in again as at the start.
        var kept = Auth.Auth;
        Reloaded(() => Auth.Logout());
        Wait(IoC.Get<IAuthSettingsService>().SetAuth(kept));
        // The kept auth is written back through the auth settings service before Initialize, so
        // Initialize finds it as a program start would.
        Reloaded(() => Wait(Auth.Initialize()));
        Assert.Equal([collection.Id], List.Select(p => p.Id));
    }

    [AvaloniaFact]
    public void AFirstCollectionOpensWithTheWindowsBarsAndStaysOpenAcrossTabs() => InWindow(window =>
    {
        SignIn();
        // FindControl gives null for a missing name, and ! only silences the warning, so a missing
        // bar shows up in the IsVisible checks.
        Control[] bars = [window.FindControl<WorkspaceLeftSideBarView>("LeftSideBar")!, window.FindControl<WorkspaceTopBarView>("WorkspaceBar")!,
            window.FindControl<WorkspaceRightSideBarView>("RightSideBar")!];
        // The collection, its title in the top bar and its icon in the workspace, with the bars.
        void Open()
        {
            // The title is matched only inside the top bar, so a side bar entry with the same text
            // does not count.
            Shown<TextBlock>(window, p => p.Text == "Collection 1" && bars[1].IsVisualAncestorOf(p));
            Shown<IconControl>(window, p => p.DataContext is UserIconViewModel { Title: "Circle" });
            Assert.All(bars, p => Assert.True(p.IsVisible));
        }

        Select(Icon("ios-circle", "Circle"));
        // Clicks the visible create button; the selected circle goes into the new collection.
        Click(window, Shown<Button>(window, p => p.Content is "+ Create collection"));
        WaitUntil(() => List.Count == 1 && List[0].IconsCount == "1");
        Click(window, Shown(window, List[0]));
        Open();

        var workspace = MainViewModel.Locator.WorkspaceViewModel;
        // Switching to Photos and back checks that the collection is still open after a tab
        // change.
        Click(window, Shown<TabStripItem>(window, p => p.DataContext == workspace.PhotosAsset));
        WaitUntil(() => workspace.SelectedAsset == workspace.PhotosAsset);
        Click(window, Shown<TabStripItem>(window, p => p.DataContext == workspace.IconsAsset));
        Open();

        // Another account with no collections, signed in on that page: the page's own notice, and the bars.
        SignIn();
        WaitUntil(() => MainViewModel.Locator.Notification.Content is IconsCollectionEmptyNotificationMessage);
        Assert.All(bars, p => Assert.True(p.IsVisible));
    });

    private static IIConsCollectionsClient Client => IoC.Get<IIConsCollectionsClient>();

    /// <summary>Signs a new account in; its (empty) collections are loaded.</summary>
    private static string SignIn()
    {
        // A new address on each call, so every test signs in as a new account with no collections.
        var email = $"{Guid.NewGuid():N}@example.com";
        // Register signs the new account in, and Reloaded waits for the collections reload that
        // follows.
        Reloaded(() => Wait(Auth.Register(email, "secret1", false)));
        return email;
    }

    /// <summary>Runs an account change and waits until the collections it reloads are loaded.</summary>
    private static void Reloaded(Action change)
    {
        var reloaded = false;
        // The handler is passed as both arguments to Register and to Unregister, which pairs the
        // two calls.
        Action<IconsCollectionsReloadMessage> handler = _ => reloaded = true;
        Messenger.Default.Register(handler, handler);
        change();
        // Waits for the message and for loading to stop, so callers see the list as loaded for the
        // new account.
        WaitUntil(() => reloaded && !Collections.Loading.IsBlocked);
        Messenger.Default.Unregister(handler, handler);
    }

    /// <summary>
    /// Builds an icon view model locally without fetching it; only the id and title vary between
    /// calls.
    /// </summary>
    private static IconViewModel Icon(string id, string title) => new(new(id, title, "ios", "free-icons", "Shapes", true, false));

    private static void Select(params IconViewModel[] icons)
    {
        // The workspace selection is replaced, not added to, so each call leaves exactly these
        // icons selected, or none when given none.
        var selection = IoC.Get<IWorkspaceSelector>().Collection;
        selection.Clear();
        foreach (var icon in icons)
            selection.Add(icon);
    }

    /// <summary>The side bar's "+ Create collection", with the icons selected.</summary>
    private static IconsCollectionViewModel Create(params IconViewModel[] selection)
    {
        Select(selection);
        return Create(() => Run(Command.CreateIconsCollections, null));
    }

    private static IconsCollectionViewModel Create(Action create)
    {
        // The count is taken before the action, so the wait can tell that a new item arrived.
        // List[0] is returned because new collections go to the top, and its own loading must also
        // have stopped.
        var count = List.Count;
        create();
        WaitUntil(() => List.Count > count && !List[0].Loading.IsBlocked);
        return List[0];
    }

    /// <summary>Clicks the collection in the side bar.</summary>
    private static void Open(IconsCollectionViewModel collection)
    {
        // ClickCommand gets the navigation as its parameter. The wait ends when the navigator's
        // current element is this collection.
        collection.ClickCommand.Execute(Collections.Navigation);
        WaitUntil(() => IoC.Get<IWorkspaceNavigator>().CurrentLoaderElement == collection);
    }

    /// <summary>Runs the test in the program's main window (the start's news splash closed).</summary>
    private static void InWindow(Action<MainWindow> test)
    {
        var window = new MainWindow();
        try
        {
            window.Show();
            WaitUntil(() =>
            {
                // Called on every poll, because the splash can appear after the window shows. The
                // wait ends once the news data is loaded.
                MainViewModel.Locator.SplashScreen.Content?.CloseCommand.Execute(null);
                return IoC.Get<INewsService>().Data != null;
            });
            test(window);
        }
        finally
        {
            // Closed in finally, so a failing test does not leave its window open for the next.
            window.Close();
        }
    }

    /// <summary>The window's first control of the kind that shows and fits, once it shows.</summary>
    private static T Shown<T>(MainWindow window, Func<T, bool> which) where T : Control
    {
        T? found = null;
        // The assignment in the condition keeps the match for the return. A timeout fails the
        // assertion, so found is set whenever this returns.
        WaitUntil(() => (found = window.GetVisualDescendants().OfType<T>().FirstOrDefault(p => p.IsEffectivelyVisible && which(p))) != null);
        return found!;
    }

    /// <summary>The item's control once it shows: a collection in the side bar, an icon of the open collection in the grid.</summary>
    private static Control Shown(MainWindow window, object item) => Shown<Control>(window, p => p is ListBoxItem or TreeViewItem && p.DataContext == item);

    private static void Click(MainWindow window, Control control)
    {
        // Press and release at the control's centre, in window coordinates. No UI jobs are run
        // afterwards, so callers wait for the result themselves.
        var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
    }

    /// <summary>The item's Rename (from its menu), then the name typed in the name box that shows and Enter.</summary>
    private static void Rename(MainWindow window, object item, string name)
    {
        // Makes sure the item's control shows before Rename runs.
        Shown(window, item);
        Run(Command.Rename, item);
        // Typed text goes to the focused element, so the wait requires a visible focused TextBox
        // belonging to this item.
        WaitUntil(() => window.FocusManager!.GetFocusedElement() is TextBox { IsEffectivelyVisible: true } box && box.DataContext == item);
        window.KeyTextInput(name);
        window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
    }

    /// <summary>Drags onto the collection in the side bar and drops there.</summary>
    private static void Drop(MainWindow window, IconsCollectionViewModel collection, Action<Point, RawDragEventType> drag)
    {
        var item = Shown(window, collection);
        // The drop point is centred across the item, 20 pixels below its top.
        var at = item.TranslatePoint(new Point(item.Bounds.Width / 2, 20), window)!.Value;
        // DragEnter comes before Drop, at the same point.
        drag(at, RawDragEventType.DragEnter);
        drag(at, RawDragEventType.Drop);
    }

    /// <summary>As the menus do: the command runs when it can.</summary>
    private static void Run(IOpCommand command, object? parameter)
    {
        // A disabled command fails the test here instead of quietly doing nothing.
        Assert.True(command.CanExecute(parameter));
        command.Execute(parameter);
    }

    private static IconsCollectionsDocInfoResponse Server(string id) =>
        Wait(Client.GetCollection(new(id, false, false, true, false), CancellationToken.None));

    /// <summary>The file dialogs answer with what the user would choose there.</summary>
    private static void WithDialogs(IDialogService dialogs, Action action)
    {
        var program = IoC.Get<IDialogService>();
        // Register replaces the global service. The program's own is registered again in finally,
        // even when the action fails.
        IoC.Global.Register(dialogs);
        try
        {
            action();
        }
        finally
        {
            IoC.Global.Register(program);
        }
    }

    /// <summary>
    /// Every dialog answers from the first path, except OpenFilesAsync, which returns all of them.
    /// </summary>
    private sealed class Chosen(string[] paths) : IDialogService
    {
        public Task<DialogPath?> SaveAsync(string fileName, string[] extensions) =>
            Task.FromResult<DialogPath?>(new(Path.Combine(paths[0], fileName + extensions[0])));

        public Task<DialogPath?> SelectFolderAsync() => Task.FromResult<DialogPath?>(new(paths[0]));

        public Task<DialogPath[]?> OpenFilesAsync(string[] extensions) => Task.FromResult<DialogPath[]?>(paths.Select(p => new DialogPath(p)).ToArray());
    }

    private static T Wait<T>(Task<T> task)
    {
        WaitUntil(() => task.IsCompleted);
        // GetResult rethrows the task's own exception rather than an AggregateException.
        return task.GetAwaiter().GetResult();
    }

    private static void Wait(Task task)
    {
        WaitUntil(() => task.IsCompleted);
        task.GetAwaiter().GetResult();
    }

    /// <summary>Runs the UI thread's work until the condition holds, failing after 20 seconds.</summary>
    private static void WaitUntil(Func<bool> condition)
    {
        // Each pass checks the condition, fails once 20 seconds are up, runs the dispatcher's
        // queued jobs, then sleeps 10 ms. A condition that is already true returns at once, with
        // no jobs run.
        for (var end = DateTime.UtcNow.AddSeconds(20); !condition(); Thread.Sleep(10))
        {
            Assert.True(DateTime.UtcNow < end, "Timed out");
            Dispatcher.UIThread.RunJobs();
        }
    }
}
