using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace NewElrevo.Views;

/// <summary>
/// Root of the workspace panel; content and bindings come from the XAML.
/// </summary>
public class WorkspaceView : Grid
{
    public WorkspaceView()
    {
        // Loads the XAML, which sets the locator-bound DataContext.
        InitializeComponent();
    }

    private void InitializeComponent() {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
}
