/*
 * A Grid-based view whose content is defined in XAML and loaded when it is constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using NewElrevo.ViewModels;

namespace NewElrevo.Views
{
    public partial class DownloadProcessView : Grid
    {
        public DownloadProcessView()
        {
            // Builds this grid's children and properties from its paired XAML markup.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
