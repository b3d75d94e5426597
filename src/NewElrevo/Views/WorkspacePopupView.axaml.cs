/*
 * Code-behind that builds this popup view from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Lunacy.Controls;
using NewElrevo.ViewModels;

namespace NewElrevo.Views;

public partial class WorkspacePopupView : DraggablePopup
{
    public WorkspacePopupView()
    {
        // Named controls from the XAML exist only after this call.
        InitializeComponent();
    }
}
