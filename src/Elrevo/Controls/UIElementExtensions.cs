/*
 * Finds a ScrollViewer by depth-first search of the visual tree. It checks the object itself
 * first, then each child's subtree in order. It returns the first match, or null when there is
 * none.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Elrevo.Controls;

public static class UIElementExtensions
{
    public static ScrollViewer GetScrollViewer(this DependencyObject o)
    {
        if (o is ScrollViewer)
            return o as ScrollViewer;

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
        {
            var child = VisualTreeHelper.GetChild(o, i);
            var result = child.GetScrollViewer();

            if (result == null)
                continue;

            return result;
        }

        return null;
    }
}
