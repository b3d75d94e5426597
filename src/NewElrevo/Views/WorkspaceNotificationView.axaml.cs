/*
 * Avalonia user control whose constructor only loads its compiled XAML layout.
 */
using Avalonia.Controls;

namespace NewElrevo.Views
{
    public partial class WorkspaceNotificationView : UserControl
    {
        public WorkspaceNotificationView()
        {
            InitializeComponent();
        }
    }
}
