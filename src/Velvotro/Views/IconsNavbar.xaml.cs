/*
 * Tree navbar of platforms and categories. On load it selects the first container in code and sets
 * _isSelectFromSettings, so the SelectedItemChanged this triggers is ignored. Later selections go
 * to the view model as a platform or a category. A CollectionSelectedMessage with a non-null
 * collection deselects the tracked item. _selectedItem is updated from the Selected event.
 */
using System.Windows;
using System.Windows.Controls;
using Velvotro.Messages;
using Velvotro.ViewModels;
using GalaSoft.MvvmLight.Messaging;

namespace Velvotro.Views
{
    public partial class IconsNavbar : TreeView
    {
        private bool _isSelectFromSettings;
        private TreeViewItem _selectedItem;

        public IconsNavbar()
        {
            InitializeComponent();
            Loaded += IconsNavbar_Loaded;
            Messenger.Default.Register<CollectionSelectedMessage>(this, ClearSelection);
        }

        private void ClearSelection(CollectionSelectedMessage msg)
        {
            if (msg.Collection != null)
            {
                _selectedItem.IsSelected = false;
            }
        }

        private void IconsNavbar_Loaded(object sender, RoutedEventArgs e)
        {
            _isSelectFromSettings = true;
            _selectedItem = (TreeViewItem)Styles.ItemContainerGenerator.ContainerFromIndex(0);
            _selectedItem.IsSelected = true;
        }

        private void IconsNavbar_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (_isSelectFromSettings)
            {
                // The flag is reset after skipping exactly one change, so every later user
                // selection is forwarded.
                _isSelectFromSettings = false;
                return;
            }

            var currentSelectedItem = e.NewValue as TreeViewItem;
            // The new value may be a TreeViewItem container, whose DataContext is then used, or
            // the bound data item itself.
            var newSelectedItem = currentSelectedItem == null ? e.NewValue : currentSelectedItem.DataContext;
            if (newSelectedItem is PlatformViewModel platformNumber)
            {
                ((IconsNavbarViewModel)DataContext).SetPlatform(platformNumber);
            }

            if (newSelectedItem is string category)
            {
                ((IconsNavbarViewModel)DataContext).SetCategory(category);
            }
        }

        private void IconsNavbar_OnSelected(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the TreeViewItem that raised Selected, kept so ClearSelection can
            // deselect it later.
            _selectedItem = (TreeViewItem)e.OriginalSource;
        }
    }

}
