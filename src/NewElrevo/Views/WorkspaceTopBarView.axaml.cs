/*
 * Declares an Avalonia user control whose contents are built from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using NewElrevo.ViewModels;

namespace NewElrevo.Views;

public partial class WorkspaceTopBarView : UserControl
{
    public WorkspaceTopBarView()
    {
        InitializeComponent();
    }
}
