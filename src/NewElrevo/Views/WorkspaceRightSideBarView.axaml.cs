using Avalonia.Controls;

namespace NewElrevo.Views;

public partial class WorkspaceRightSideBarView : UserControl
{
    /// <summary>
    /// The bar's content and templates are defined in the XAML; this only loads it.
    /// </summary>
    public WorkspaceRightSideBarView()
    {
        InitializeComponent();
    }
}
