/*
 * Code-behind for the icon grid, talking to the rest of the app through MvvmLight Messenger
 * messages. A double-click exports the icon to a temp file and opens it. Dragging out exports the
 * selected icons as a file drop list and also attaches the view models under the "icons8svg"
 * format. Files dropped in are sent on as an add-to-collection message. The code also broadcasts
 * the selection and lets the Delete key remove icons in collection mode. One shared tooltip opens
 * after a hover delay, and the list scrolls back to the top when the view model raises OnClear.
 * Non-exportable icons send a PaidFeatureMessage carrying the selected exporter type instead of
 * being exported.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Model;
using Velvotro.Messages;
using Velvotro.ViewModels;
using IO = System.IO;

namespace Velvotro.Views
{
    public partial class IconsList : Grid
    {
        /// <summary>
        /// The list box's inner ScrollViewer, found on the first OnClear and then reused.
        /// </summary>
        private ScrollViewer _scroll;
        /// <summary>
        /// One tooltip instance, taken from resources on load and re-targeted to whichever icon is
        /// hovered.
        /// </summary>
        private ToolTip _iconsTooltip;

        public IconsList()
        {
            InitializeComponent();
        }

        void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!(sender is FrameworkElement elementSender))
                {
                    return;
                }

                var listBoxItem = GetParent<ListBoxItem>(elementSender);
                if (listBoxItem != null && listBoxItem.IsSelected)
                {
                    // Handling the press on an already selected item stops the ListBox from
                    // collapsing a multi-selection to one item, so a following drag still carries
                    // every selected icon.
                    e.Handled = true;
                }

                if (!(elementSender.DataContext is IconViewModel iconViewModel))
                {
                    return;
                }
                var iconsListViewModel = DataContext as IconsListViewModel;
                // A double-click raises this handler twice, first with ClickCount 1 and then with
                // 2. A non-exportable icon therefore sends a PaidFeatureMessage on both clicks.
                if (e.ClickCount == 1)
                {
                    if (!iconViewModel.IsExportable)
                    {
                        Messenger.Default.Send(new PaidFeatureMessage(iconsListViewModel?.SelectedExporter?.Type));
                    }

                }
                else if (e.ClickCount == 2)
                {
                    if (!iconViewModel.IsExportable)
                    {
                        Messenger.Default.Send(new PaidFeatureMessage(iconsListViewModel?.SelectedExporter?.Type));
                        return;
                    }
                    // The exported temp file path is handed to the shell, which opens it with the
                    // associated program.
                    Process.Start(new ProcessStartInfo(iconViewModel.ExportToTempFile()));
                }

            }
            catch (Exception exception)
            {
                AppCore.Log.Error(exception, "Failed to open icon");
            }
        }
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // A drag starts only while the left button is held and at least one item is
                // selected.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                if (IconsListBox.SelectedItems.Count == 0)
                {
                    return;
                }

                var iconsListViewModel = DataContext as IconsListViewModel;
                if (IconsListBox.SelectedItems.Count == 1)
                {
                    if (!(IconsListBox.SelectedItems[0] is IconViewModel icon))
                    {
                        return;
                    }

                    if (!icon.IsExportable)
                    {
                        Messenger.Default.Send(new PaidFeatureMessage(iconsListViewModel?.SelectedExporter?.Type));
                        return;
                    }

                    var file = icon.ExportToTempFile();
                    var dragDropDataObject = new DataObject();
                    dragDropDataObject.SetFileDropList(new StringCollection { file });
                    dragDropDataObject.SetData("icons8svg", new[] { icon });
                    DragDrop.DoDragDrop(this, dragDropDataObject, DragDropEffects.Copy);
                }
                else
                {
                    // Non-exportable icons are skipped. For example, with three selected and one
                    // exportable, the drop list holds one file. If none is exportable, a
                    // paid-feature message is sent instead.
                    var file = new StringCollection();
                    foreach (var viewModel in IconsListBox.SelectedItems)
                    {
                        if (viewModel is IconViewModel icon)
                        {
                            if (!icon.IsExportable)
                            {
                                continue;
                            }
                            var tempFile = icon.ExportToTempFile();
                            file.Add(tempFile);
                        }

                    }

                    if (file.Count == 0)
                    {
                        Messenger.Default.Send(new PaidFeatureMessage(iconsListViewModel?.SelectedExporter?.Type));
                        return;
                    }

                    var dragDropDataObject = new DataObject();
                    dragDropDataObject.SetFileDropList(file);
                    // The custom format carries every selected item, including the ones skipped in
                    // the file list.
                    dragDropDataObject.SetData("icons8svg", IconsListBox.SelectedItems.Cast<IconViewModel>().ToArray());
                    DragDrop.DoDragDrop(this, dragDropDataObject, DragDropEffects.Copy);
                }
            }
            catch (Exception exception)
            {
                AppCore.Log.Error(exception, "Failed to drag and drop icon");
            }
        }

        /// <summary>
        /// Walks up the visual tree recursively and returns the nearest ancestor of type T, or null
        /// at the root.
        /// </summary>
        private static T GetParent<T>(DependencyObject item) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(item);
            if (parent == null)
            {
                return null;
            }

            var parentElement = parent as T ?? GetParent<T>(parent);
            return parentElement;
        }

        private void IconsList_OnDrop(object sender, DragEventArgs e)
        {
            // Accepts either the standard FileDrop format or "FileName". If the data is not a
            // string array, the cast yields null and that null is still sent.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetFormats().Contains("FileName"))
            {
                var files = (e.Data.GetData(DataFormats.FileDrop) ?? e.Data.GetData("FileName")) as string[];
                Messenger.Default.Send(new AddUserIconsToCollectionMessage(files));
            }
        }

        private void IconsListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The message is sent only for a non-empty selection, so clearing the selection
            // broadcasts nothing.
            var icon = IconsListBox.SelectedItems.Cast<IconViewModel>().Select(i => i.GetIcon()).ToArray();
            if (icon.Length > 0)
            {
                Messenger.Default.Send(new SelectedIconsMessage(icon));
            }
        }

        private void IconsList_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && IconsListBox.SelectedItems.Count > 0)
            {
                // Only icons in collection mode are deleted. The selection is copied to a list
                // first, so running the delete commands does not change the collection being
                // enumerated.
                IconsListBox.SelectedItems.Cast<IconViewModel>().Where(i => i.IsCollectionMode).ToList()
                    .ForEach(i => i.DeleteIconCommand.Execute(null));
            }
        }

        private void RequestIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AppCore.NavigatePath(AppCore.Urls.RequestIcon);
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = ((ContextMenu)sender);
            ((IconViewModel)menu?.DataContext).UpdateState();
        }

        private void Buy_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The configured query string is used as a format string with the unlocksvg event as
            // its argument.
            var queryString = System.Configuration.ConfigurationManager.AppSettings["AnalyticsQueryString"];
            Process.Start(new ProcessStartInfo("https://vendor.example/buy" + string.Format(queryString, AnalyticsEventType.unlocksvg)));
        }

        private void IconsList_OnLoaded(object sender, RoutedEventArgs e)
        {
            _iconsTooltip = (ToolTip) Resources["IconTooltip"];
            ((IconsListViewModel)DataContext).OnClear += (o, args) =>
            {
                // The ScrollViewer is taken as the first visual child of IconsListBox and cached
                // in _scroll.
                var scrollViewer = _scroll ?? (_scroll = VisualTreeHelper.GetChild(IconsListBox, 0) as ScrollViewer);
                scrollViewer?.ScrollToTop();
            };
        }

        private async void Bd_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // The 200 ms delay and the IsMouseOver check together mean a pointer that only passes
            // over an icon does not open the tooltip.
            await Task.Delay(200);

            var fe = (FrameworkElement) sender;
            if (fe.IsMouseOver)
            {
                _iconsTooltip.DataContext = fe.DataContext;
                _iconsTooltip.PlacementTarget = fe;
                _iconsTooltip.IsOpen = true;

            }
            
        }

        private void Bd_OnMouseLeave(object sender, MouseEventArgs e)
        {
            _iconsTooltip.IsOpen = false;
        }

        /// <summary>
        /// Closing the tooltip on scroll keeps it from lingering over an icon that has moved away.
        /// </summary>
        private void Bd_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            _iconsTooltip.IsOpen = false;
        }
    }
}
