/*
 * Code-behind for the icon list view: it resizes the header image with the view, turns file drops
 * into a request to add those files to the view model's selected collection, and handles list
 * keys. Delete or Backspace removes an icon in collection mode, Ctrl+C stores the current
 * selection in the selection service and puts exported files on the clipboard, and Ctrl+V pastes
 * the stored icons into a collection. On load it caches a tooltip resource in a static field, and
 * it clears a list box's selection once keyboard focus leaves it.
 */
using Velvotro.Core;
using Lunacy.Base;
using Lunacy.Mvvm;
using Elrevo.Messages;
using Elrevo.Services;
using Elrevo.ViewModels;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elrevo.Views;

/// <summary>
/// Interaction logic for IconsList.xaml
/// </summary>
public partial class IconsList
{
    /// <summary>
    /// Static, so it is shared by every instance and replaced by each load; it stays null until a
    /// load finds the resource.
    /// </summary>
    public static ToolTip? IconsTooltip;
    public IconsList() {
        InitializeComponent();
        SizeChanged += OnSizeChanged;
    }

    void OnSizeChanged(object sender, SizeChangedEventArgs e) {
        // Cut-off at 480: a height of 479 gives 100, and 480 or more gives 200.
        Img1.Height = (e.NewSize.Height < 480 ? 100 : 200);
    }

    void IconsList_OnDrop(object sender, DragEventArgs e) {
        var formats = e.Data.GetFormats();
        // Only drops that carry the file drop or "FileName" format are handled; any other drop is ignored.
        if (formats.Contains(DataFormats.FileDrop) || formats.Contains("FileName")) {
            // FileDrop data is preferred and "FileName" is the fallback; if the data is not a
            // string array, the cast yields null and that null goes into the message.
            var dataStr = (e.Data.GetData(DataFormats.FileDrop) ?? e.Data.GetData("FileName")) as string[];
            if (DataContext is IconsListViewModel vm) {
                var collection = vm.SelectedCollection;
                // With no selected collection, the drop is ignored.
                if (collection != null) {
                    Messenger.Default.Send(new AddUserIconsToCollectionMessage(dataStr, collection));
                }
            }
        }
    }

    void IconsList_OnKeyDown(object sender, KeyEventArgs e) {
        if (e.Key is Key.Delete or Key.Back) {
            // Deletion needs the sender's data context to be an IconViewModel in collection mode;
            // elsewhere the keys do nothing.
            if (sender is FrameworkElement { DataContext: IconViewModel item } && item.IsCollectionMode) {
                item.DeleteIconCommand.Execute(null);
            }
        }

        // Modifiers must be exactly Control, so Ctrl+Shift+C does not copy.
        if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control) {
            try {
                var service = IoC.Get<ISelectionService>();
                // A snapshot of the selection is kept for the later Ctrl+V, so a paste still uses
                // these icons after the selection changes.
                service.CopiedIcons = service.SelectedItems.ToArray();
                var fileCollection = new StringCollection();
                // Each copied icon is written out by ExportToTempFile, and the returned paths
                // become the clipboard's file drop list.
                fileCollection.AddRange(service.CopiedIcons.Select(x => x.ExportToTempFile()).ToArray());
                // Any exception from the lookup, the export or the clipboard is swallowed;
                // CopiedIcons is already set by then even if the clipboard is not.
                Clipboard.SetFileDropList(fileCollection);
            }
            catch {
                //ignore
            }
        }
        else if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control) {
            try {
                var service = IoC.Get<ISelectionService>();
                // Nothing is pasted until something has been copied.
                if (service.CopiedIcons.Length > 0) {
                    if (DataContext is IconsListViewModel vm && vm.SelectedCollection != null) {
                        // The paste target is the CollectionsListViewModel's selected collection
                        // from IoC, not this view's; if that is null, the exception is swallowed
                        // by the catch.
                        IoC.Get<CollectionsListViewModel>().SelectedCollection!.Paste(service.CopiedIcons);
                    }
                }
            } catch {
                //ignore
            }
        }
    }

    void RequestIcon_MouseDown(object sender, MouseButtonEventArgs e) {
        // Opens the request-icon URL with the query string from GetQuery appended.
        Icons8Core.NavigatePath(Icons8Core.Urls.RequestIcon + Icons8Core.Urls.GetQuery());
    }

    void ContextMenu_Opened(object sender, RoutedEventArgs e) {
        // If the sender is not a ContextMenu or its data context is not an IconViewModel, nothing
        // happens.
        var cm = sender as ContextMenu;
        (cm?.DataContext as IconViewModel)?.UpdateState();
    }

    void IconsList_OnLoaded(object sender, RoutedEventArgs e) {
        try {
            // An exception from the lookup or the cast is swallowed, so the static field keeps its
            // previous value.
            IconsTooltip = (ToolTip)Resources["IconTooltip"];
        }
        catch (Exception) {
            //xaml related error
        }
    }

    void Login_OnMouseDown(object sender, RoutedEventArgs e) {
        // When already authenticated, the clicked login element is hidden; otherwise a login
        // request is sent.
        if (Icons8Core.IsAuthentificated) {
            ((UIElement)sender).Visibility = Visibility.Collapsed;
        }
        else {
            Messenger.Default.Send(new NeedToShowLogin());
        }
    }

    void Lb_OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e) {
        // Focus moving between items inside the list box keeps the selection; it is cleared only
        // once focus leaves the list box.
        if (sender is ListBox lb && !lb.IsKeyboardFocusWithin) {
            lb.SelectedItem = null;
        }
    }
}
