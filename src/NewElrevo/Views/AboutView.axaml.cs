/*
 * Grid view whose content comes from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace NewElrevo.Views
{
    public partial class AboutView : Grid
    {
        public AboutView()
        {
            // Builds the markup's children into this instance; without it the grid stays empty.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
