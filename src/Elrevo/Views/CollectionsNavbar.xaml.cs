/*
 * Code-behind for a navigation list of collections. Drops and Ctrl+V pastes go to the
 * CollectionViewModel in the sender's DataContext. A left press near the top of an already
 * selected item unselects it, and Enter in RenameKeyDown moves focus back to ListBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lunacy.Base;
using Elrevo.Services;
using Elrevo.ViewModels;

namespace Elrevo.Views
{
    public partial class CollectionsNavbar : Grid
    {
        public CollectionsNavbar()
        {
            InitializeComponent();
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            ((CollectionViewModel) ((FrameworkElement) sender).DataContext).HandleDrop(e.Data);
        }

        private void EventSetter_OnHandler(object sender, MouseButtonEventArgs e)
        {
            var item = (ListBoxItem) sender;
            if (item.IsSelected)
            {
                // The position is relative to the item, so only presses in its top 50 units (say Y
                // = 20) unselect it; Handled stops the press from reaching later handlers.
                if (Mouse.GetPosition(item).Y < 50 && e.LeftButton == MouseButtonState.Pressed)
                {
                    item.IsSelected = false;
                    e.Handled = true;
                }
            }
        }

        private void UIElement_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Any failure is swallowed silently, including a DataContext that is not a
                // CollectionViewModel; with no copied icons nothing happens.
                try
                {
                    var ss = IoC.Get<ISelectionService>();
                    if (ss.CopiedIcons.Length != 0)
                        ((CollectionViewModel) ((FrameworkElement) sender).DataContext).Paste(ss.CopiedIcons);
                }
                catch
                {
                }
            }
        }

        void RenameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                ListBox.Focus();
        }
    }
}
