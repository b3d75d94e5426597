/*
 * Grid-based view whose children come from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace NewElrevo.Views
{
    public partial class SelectorColorView : Grid
    {
        public SelectorColorView()
        {
            // Without this load, the grid stays empty of markup-defined children.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
