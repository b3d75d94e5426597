// ReSharper disable ExplicitCallerInfoArgument
namespace Velvotro.Controls
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Common;
    using Core;
    using GalaSoft.MvvmLight.Messaging;
    using Messages;
    using ViewModels.ExportMenu;
    using ViewModels.ExportMenu.Base;

    /// <summary>
    /// Interaction logic for ExportControl.xaml
    /// </summary>
    public partial class ExportControl : UserControl
    {
        /// <summary>
        /// Created in the constructor and set as DataContext, so the XAML bindings and these
        /// handlers share one ExportViewModel.
        /// </summary>
        public ExportViewModel ViewModel { get; }

        #region Init

        public ExportControl()
        {
            InitializeComponent();
            DataContext = ViewModel = new ExportViewModel();
        }
        #endregion

        #region Handlers

        /// <summary>
        /// The cast throws unless the clicked element's DataContext is a FormatItemViewModel. Its
        /// format is then broadcast as a FormatChangedMessage.
        /// </summary>
        private void FormatChangedCommand(object sender, MouseButtonEventArgs e)
        {
            AppCore.Post.Send(new FormatChangedMessage(((FormatItemViewModel)((FrameworkElement)sender).DataContext).Format));
        }

        /// <summary>
        /// Load runs on every Loaded event, not only the first.
        /// </summary>
        private void UserControl_Loaded(object sender, System.EventArgs e)
        {
            ViewModel.Load();
        }

        private void NeedToSeePricing()
        {
            ViewModel.SeePricing();
        }

        private void SizeChangedCommand(object sender, MouseButtonEventArgs e)
        {
            var context = ((FrameworkElement)sender).DataContext;

            // Clicks on elements whose DataContext is not an ISizeItem are ignored.
            if (!(context is ISizeItem)) return;
            var sizeViewModel = ((ISizeItem)context);

            // Only a CustomSizeItemViewModel marks the message as custom.
            var message = new SizeChangedMessage(sizeViewModel.Size)
            {
                IsCustom = sizeViewModel is CustomSizeItemViewModel
            };

            // Static is updated before the message goes out, so listeners that read Static see the
            // new size.
            Static.CurrentSize = message.Size;
            Static.CurrentSizeIsCustom = message.IsCustom;

            AppCore.Post.Send(message);
        }

        /// <summary>
        /// Routes the BuyFormat child's pricing request to ViewModel.SeePricing.
        /// </summary>
        private void UserControl_Initialized(object sender, System.EventArgs e)
        {
            BuyFormat.NeedToSeePricing += NeedToSeePricing;
        }

        /// <summary>
        /// Only Return in a custom size box that is in input mode has an effect: it leaves custom
        /// and input mode and switches to display mode.
        /// </summary>
        private void SizeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            if (!(((FrameworkElement)sender).DataContext is CustomSizeItemViewModel vm)) return;
            if (!vm.IsInputMode)
                return;

            vm.IsCustomMode = false;

            vm.IsInputMode = false;
            vm.IsDisplayMode = true;
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Sends the selected format, or null when none is selected, over Messenger.Default. A
            // ColorPicker_GotFocus UI message follows.
            Messenger.Default.Send(new PaidFeatureMessage(ViewModel.Formats.FirstOrDefault(f => f.IsSelected)?.Format));
            Messenger.Default.Send(new UIMessage("ColorPicker_GotFocus"));
        }

        #endregion

    }
}
