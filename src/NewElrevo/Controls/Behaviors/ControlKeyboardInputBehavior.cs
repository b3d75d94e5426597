using Avalonia.Controls;
using Avalonia.Input;
using Lunacy.Base;
using Lunacy.Behaviors;
using Lunacy.Input;

namespace NewElrevo.Controls.Behaviors;

/// <summary>
/// Turns the keys pressed in the window, and not taken by the focused control, into the program's
/// shortcuts: it finds the command type of the key and lets the shortcuts service run the command
/// bound to it. Copy, Paste and Select all use the platform's own keys; the others the platform's
/// command modifier (Ctrl, or Cmd on macOS) with E (Export) and F (Find), Delete or Backspace
/// (Delete) and F2 (Rename).
/// </summary>
public class ControlKeyboardInputBehavior : Behavior<Window>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.KeyDown += OnKeyDown;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.KeyDown -= OnKeyDown;
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (GetCommandType(e) is { } commandType)
            e.Handled = IoC.Get<IShortcutsService>().Execute(commandType);
    }

    private CommandType? GetCommandType(KeyEventArgs e)
    {
        var hotkeys = AssociatedObject?.PlatformSettings?.HotkeyConfiguration;
        if (hotkeys == null)
            return null;

        if (hotkeys.Copy.Any(x => x.Matches(e)))
            return CommandType.Copy;
        if (hotkeys.Paste.Any(x => x.Matches(e)))
            return CommandType.Paste;
        if (hotkeys.SelectAll.Any(x => x.Matches(e)))
            return CommandType.SelectAll;

        var command = hotkeys.CommandModifiers;
        return (e.Key, e.KeyModifiers) switch
        {
            (Key.E, var m) when m == command => CommandType.Export,
            (Key.F, var m) when m == command => CommandType.Find,
            (Key.Delete or Key.Back, KeyModifiers.None) => CommandType.Delete,
            (Key.F2, KeyModifiers.None) => CommandType.Rename,
            _ => null
        };
    }
}
