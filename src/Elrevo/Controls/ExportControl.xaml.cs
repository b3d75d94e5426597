/*
 * Code-behind for the export panel. It creates its own ExportViewModel as the data context and
 * loads it when the control loads. It turns clicks on format and size items into messenger
 * broadcasts. A size click first writes the size and its custom flag into shared static core
 * state, so listeners that read that state see the new value. A press on the paid-feature area
 * broadcasts the selected format plus a "ColorPicker_GotFocus" UI message, which the export menu
 * handles by closing its popup.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Lunacy.Mvvm;
using Elrevo.Messages;
using Elrevo.Messages.FUE;
using Elrevo.ViewModels.ExportMenu;
using Elrevo.ViewModels.ExportMenu.Base;

namespace Elrevo.Controls
{
    public partial class ExportControl : UserControl
    {
        public ExportViewModel ViewModel { get; }

        public ExportControl()
        {
            this.InitializeComponent();
            this.DataContext = ViewModel = new ExportViewModel();
        }

        private void FormatChangedCommand(object sender, MouseButtonEventArgs e)
        {
            var format = ((sender as FrameworkElement).DataContext as FormatItemViewModel).Format;
            Messenger.Default.Send(new FormatChangedMessage(format));
        }

        private void UserControl_Loaded(object sender, System.EventArgs e)
        {
            ViewModel.Load();
        }

        private void SizeChangedCommand(object sender, MouseButtonEventArgs e)
        {
            object vm = (sender as FrameworkElement).DataContext;
            // Data contexts that are not ISizeItem are ignored, so clicks on other kinds of rows
            // do nothing here.
            if (!(vm is ISizeItem))
                return;
            var si = (vm as ISizeItem);

            var message = new SizeChangedMessage(si.Size) { IsCustom = si is CustomSizeItemViewModel };
            Icons8Core.CurrentSize = message.Size;
            Icons8Core.CurrentSizeIsCustom = message.IsCustom;
            Messenger.Default.Send(message);
        }

        private void SizeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) 
                return;
            // Escape acts only while the custom size item is in input mode, and it switches the
            // item back to plain display mode.
            if (!(SizeTextBox.DataContext is CustomSizeItemViewModel sizeItem) || !sizeItem.IsInputMode)
                return;
            
            sizeItem.IsCustomMode = false;
            sizeItem.IsInputMode = false;
            sizeItem.IsDisplayMode = true;
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var format = ViewModel.Formats.FirstOrDefault(f => f.IsSelected);
            Messenger.Default.Send(new PaidFeatureMessage(format?.Format));
            Messenger.Default.Send(new UIMessage("ColorPicker_GotFocus"));
        }
    }
}
