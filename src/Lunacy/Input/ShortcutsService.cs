namespace Lunacy.Input;

/// <summary>
/// Keeps one command per command type; the window's keyboard behaviour runs it when its keys are
/// pressed and the command can run.
/// </summary>
public sealed class ShortcutsService : IShortcutsService
{
    private readonly Dictionary<CommandType, IOpCommand> _commands = new();

    public void Bind(CommandType commandType, IOpCommand command) => _commands[commandType] = command;

    public bool Execute(CommandType commandType)
    {
        if (!_commands.TryGetValue(commandType, out var command) || !command.CanExecute(null))
            return false;
        command.Execute(null);
        return true;
    }
}

public enum KeyModifier
{
    Ctrl,
    Win
}

public static class Shortcut
{
    /// <summary>The modifier of the platform's command shortcuts: Cmd (the Win key) on macOS, else Ctrl.</summary>
    public static KeyModifier CommandKey => OperatingSystem.IsMacOS() ? KeyModifier.Win : KeyModifier.Ctrl;
}
