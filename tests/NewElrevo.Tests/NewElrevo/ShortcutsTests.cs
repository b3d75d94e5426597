using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Lunacy.Base;
using Lunacy.Input;
using NewElrevo.ViewModels.Assets;
using NewElrevo.Views;
using ProgramCommands = NewElrevo.Commands.Commands;
using static NewElrevo.Tests.NewElrevo.MainWindowTests;

namespace NewElrevo.Tests.NewElrevo;

public class ShortcutsTests
{
    private sealed class Recorder(CommandType type, List<CommandType> runs) : IOpCommand
    {
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => runs.Add(type);
    }

    [AvaloniaFact]
    public void TheKeysOfExportRenameDeleteFindCopyPasteAndSelectAll_ReachTheirCommands()
    {
        var window = new MainWindow();
        window.Show();
        // The keys go where the focus is, as after a click in the window.
        window.Focus();
        void Press(Key key, RawInputModifiers modifiers = RawInputModifiers.None) => window.KeyPress(key, modifiers, PhysicalKey.None, null);

        // The program's own commands: select all that is shown (once it is loaded: loading clears
        // the selection), go to the search.
        Assert.True(WaitUntil(() =>
        {
            Press(Key.A, RawInputModifiers.Control);
            return IoC.Get<IWorkspaceSelector>().Collection.Count > 0;
        }));
        Press(Key.F, RawInputModifiers.Control);
        Assert.True(ProgramCommands.Find.IsFocused);
        // Out of the search box again (which takes Delete, Copy, Paste and Select all as text keys).
        window.Focus();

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
