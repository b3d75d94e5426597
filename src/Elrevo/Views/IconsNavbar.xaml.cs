/*
 * Code-behind for a scroll viewer that holds a styles tree and a categories tree and passes the
 * user's picks to its IconsNavbarViewModel. The first item of each tree is selected on load, on a
 * SystemIconsLoadedMessage, and on a CollectionSelectedMessage with a non-null collection. During
 * that automatic selection the selection-changed handler is detached, so only user picks reach
 * SetPlatform or SetCategory. Messenger registrations made in the constructor are removed on
 * Unloaded.
 */
using Lunacy.Mvvm;
using Elrevo.Controls;
using Elrevo.Messages;
using Elrevo.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views;

public partial class IconsNavbar : FlawlessScrollViewer
{
    public IconsNavbar() {
        InitializeComponent();
        Loaded += IconsNavbar_Loaded;
        Unloaded += IconsNavbar_Unloaded;
        // Registered in the constructor and removed in IconsNavbar_Unloaded.
        Messenger.Default.Register<CollectionSelectedMessage>(this, ClearSelection);
        Messenger.Default.Register<SystemIconsLoadedMessage>(this, SelectFirstItems);
    }

    void IconsNavbar_Unloaded(object sender, RoutedEventArgs e) {
        // Detached here; the next SelectFirstItems call attaches them again.
        StylesTreeView.SelectedItemChanged -= IconsNavbar_OnSelectedItemChanged;
        CategoriesTreeView.SelectedItemChanged -= IconsNavbar_OnSelectedItemChanged;

        Messenger.Default.Unregister<CollectionSelectedMessage>(this, ClearSelection);
        Messenger.Default.Unregister<SystemIconsLoadedMessage>(this, SelectFirstItems);
    }

    void ClearSelection(CollectionSelectedMessage msg) {
        if (msg.Collection != null) {
            // Invoke runs the reset on the view's dispatcher and waits for it; a message with a
            // null collection is ignored.
            Dispatcher.Invoke(SelectFirstItems);
        }
    }

    void IconsNavbar_Loaded(object sender, RoutedEventArgs e) {
        SelectFirstItems();
    }

    void SelectFirstItems(SystemIconsLoadedMessage msg) {
        // Handed to DispatcherHelper.RunAsync instead of being run on the calling thread.
        DispatcherHelper.RunAsync(SelectFirstItems);
    }

    void SelectFirstItems() {
        // Detaching first keeps these selections from reaching the view model, and it stops the +=
        // below from adding a second subscription.
        StylesTreeView.SelectedItemChanged -= IconsNavbar_OnSelectedItemChanged;
        CategoriesTreeView.SelectedItemChanged -= IconsNavbar_OnSelectedItemChanged;

        // ContainerFromIndex returns null while the first container has not been generated, e.g.
        // before items load; the step is then skipped until a later call.
        var tvi = (TreeViewItem)Styles.ItemContainerGenerator.ContainerFromIndex(0);
        if (tvi != null) {
            tvi.IsSelected = true;
        }
        tvi = (TreeViewItem)Categories.ItemContainerGenerator.ContainerFromIndex(0);
        if (tvi != null) {
            tvi.IsSelected = true;
        }

        StylesTreeView.SelectedItemChanged += IconsNavbar_OnSelectedItemChanged;
        CategoriesTreeView.SelectedItemChanged += IconsNavbar_OnSelectedItemChanged;
    }

    void IconsNavbar_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
        if (e.NewValue == null) return;
        var tvi = e.NewValue as TreeViewItem;
        // NewValue may be a TreeViewItem or the bound data item itself; for a container its
        // DataContext is used.
        var item = tvi != null ? tvi.DataContext : e.NewValue;
        // PlatformViewModel goes to SetPlatform and a string goes to SetCategory; other item types
        // are ignored.
        if (item is PlatformViewModel platformModel) {
            ((IconsNavbarViewModel)DataContext).SetPlatform(platformModel);
        }

        if (item is string category) {
            ((IconsNavbarViewModel)DataContext).SetCategory(category);
        }
    }
}
