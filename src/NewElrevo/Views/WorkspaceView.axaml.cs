/*
 * Avalonia view that is itself a Grid, populated from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace NewElrevo.Views;

public partial class WorkspaceView : Grid
{
    public WorkspaceView()
    {
        // Loads the markup's children; without it the grid stays empty.
        InitializeComponent();
    }
}
