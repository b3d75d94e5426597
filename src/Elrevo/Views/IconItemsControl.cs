/*
 * Items control that generates an IconControl as the container for each item.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views
{
    public class IconItemsControl : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new IconControl();
        }
    }
}
