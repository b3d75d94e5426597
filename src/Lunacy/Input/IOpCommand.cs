using System.Windows.Input;

namespace Lunacy.Input;

/// <summary>
/// A command of the program that menus, buttons and keyboard shortcuts share.
/// </summary>
public interface IOpCommand : ICommand
{
}

public static class OpDispatch
{
    /// <summary>
    /// Runs an action on the UI thread; commands raise CanExecuteChanged through it. Without it they
    /// raise on the calling thread.
    /// </summary>
    public static Action<Action>? Dispatch { get; set; }
}

public enum CommandType
{
    Export,
    Rename,
    Delete,
    Find,
    Copy,
    Paste,
    SelectAll
}

/// <summary>
/// Runs a command when the keys of its command type are pressed.
/// </summary>
public interface IShortcutsService
{
    void Bind(CommandType commandType, IOpCommand command);

    /// <summary>Runs the command bound to the type; true when one ran.</summary>
    bool Execute(CommandType commandType);
}
