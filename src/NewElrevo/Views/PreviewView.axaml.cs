/*
 * Grid-based view whose children come from its paired markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace NewElrevo.Views;

public partial class PreviewView : Grid
{
    public PreviewView()
    {
        // Without this load, the view stays an empty grid.
        AvaloniaXamlLoader.Load(this);
    }
}
