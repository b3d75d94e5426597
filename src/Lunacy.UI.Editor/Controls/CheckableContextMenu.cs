using Avalonia.Controls;
using Avalonia.LogicalTree;

namespace Lunacy.Controls;

/// <summary>
/// A context menu that checks its commands each time it opens: an item of class AutoHide shows
/// only while its command can execute with its parameter, so the menu offers just what applies to
/// the current selection.
/// </summary>
public class CheckableContextMenu : ContextMenu
{
    public const string AutoHideClass = "AutoHide";

    protected override Type StyleKeyOverride => typeof(ContextMenu);

    public CheckableContextMenu()
    {
        Opened += (_, _) => CheckItems(this);
    }

    private static void CheckItems(ILogical parent)
    {
        foreach (var item in parent.LogicalChildren.OfType<MenuItem>())
        {
            if (item.Command != null && item.Classes.Contains(AutoHideClass))
                item.IsVisible = item.Command.CanExecute(item.CommandParameter);
            CheckItems(item);
        }
    }
}
