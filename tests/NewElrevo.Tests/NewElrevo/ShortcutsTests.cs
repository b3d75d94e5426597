using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using Lunacy.Abstract;
using Lunacy.Base;
using Lunacy.Input;
using Lunacy.ViewModels;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.Assets;
using NewElrevo.Views;
using ProgramCommands = NewElrevo.Commands.Commands;
using static NewElrevo.Tests.NewElrevo.MainWindowTests;

namespace NewElrevo.Tests.NewElrevo;

public class ShortcutsTests : IDisposable
{
    private sealed class Recorder(CommandType type, List<CommandType> runs) : IOpCommand
    {
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => runs.Add(type);
    }

    /// <summary>The test leaves the program as it starts: nothing selected.</summary>
    public void Dispose() => Restore();

    [AvaloniaFact]
    public void TheKeysOfExportRenameDeleteFindCopyPasteAndSelectAll_ReachTheirCommands()
    {
        var window = new MainWindow();
        window.Show();
        void Press(Key key, RawInputModifiers modifiers = RawInputModifiers.None) => window.KeyPress(key, modifiers, PhysicalKey.None, null);
        // The keys go where the focus is: a click on an icon of the grid puts it there (once the
        // start's news is in and its splash closed).
        TreeViewItem Icon() => window.GetVisualDescendants().OfType<TreeViewItem>().FirstOrDefault(p => p.DataContext is IconViewModel && p.IsEffectivelyVisible);
        void ClickAnIcon()
        {
            var point = Icon().TranslatePoint(new Point(10, 10), window)!.Value;
            window.MouseDown(point, MouseButton.Left);
            window.MouseUp(point, MouseButton.Left);
        }
        Assert.True(WaitUntil(() =>
        {
            MainViewModel.Locator.SplashScreen.Content?.CloseCommand.Execute(null);
            return IoC.Get<INewsService>().Data != null && Icon() != null;
        }));
        ClickAnIcon();

        // The program's own commands: select all that is shown (once it is loaded: loading clears
        // the selection), go to the search.
        Assert.True(WaitUntil(() =>
        {
            Press(Key.A, RawInputModifiers.Control);
            return IoC.Get<IWorkspaceSelector>().Collection.Count > 1;
        }));
        Press(Key.F, RawInputModifiers.Control);
        Assert.True(WaitUntil(() => window.FocusManager!.GetFocusedElement() is TextBox { Watermark: "Search" }));
        // Out of the search box again (which takes Delete, Copy, Paste and Select all as text keys).
        ClickAnIcon();

        // Each key reaches the command bound to its type.
        var shortcuts = IoC.Get<IShortcutsService>();
        var runs = new List<CommandType>();
        foreach (var type in Enum.GetValues<CommandType>())
            shortcuts.Bind(type, new Recorder(type, runs));
        try
        {
            Press(Key.E, RawInputModifiers.Control);
            Press(Key.F2);
            Press(Key.Delete);
            Press(Key.F, RawInputModifiers.Control);
            Press(Key.C, RawInputModifiers.Control);
            Press(Key.V, RawInputModifiers.Control);
            Press(Key.A, RawInputModifiers.Control);
            Assert.Equal(Enum.GetValues<CommandType>(), runs);
        }
        finally
        {
            // The program's bindings (WorkspaceViewModel's) again.
            IOpCommand[] commands = [ProgramCommands.Export, ProgramCommands.Rename, ProgramCommands.Delete, ProgramCommands.Find, ProgramCommands.Copy, ProgramCommands.Paste, ProgramCommands.SelectAll];
            foreach (var type in Enum.GetValues<CommandType>())
                shortcuts.Bind(type, commands[(int)type]);
            window.Close();
        }
    }
}
