/*
 * Code-behind for a scrollable collections navbar. A drop on any element hands the dropped data to
 * the CollectionViewModel that is that element's DataContext.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Velvotro.Views
{
    public partial class CollectionsNavbar : ScrollViewer
    {
        public CollectionsNavbar()
        {
            InitializeComponent();
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            ((ViewModels.CollectionViewModel)((FrameworkElement)sender).DataContext).HandleDrop(e.Data);
        }
    }
}
