/*
 * Code-behind for the export menu grid, whose work here is opening and closing one popup. A button
 * click toggles the popup. Loaded initializes the view model and ties the popup to the host
 * window, so moving, resizing, hiding or deactivating the window closes it. Loaded also registers
 * three messenger handlers that close the popup. Unloaded unregisters those same handlers, so the
 * two events must stay paired or a removed control keeps receiving messages.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Velvotro.Core;
using Lunacy.Mvvm;
using Elrevo.Messages;
using Elrevo.ViewModels.ExportMenu;

namespace Elrevo.Controls
{
    /// <summary>
    /// Interaction logic for ExportMenuControl.xaml
    /// </summary>
    public partial class ExportMenuControl : Grid
    {
        public ExportMenuViewModel ViewModel { get; }

        public ExportMenuControl()
        {
            InitializeComponent();
            this.DataContext = ViewModel = new ExportMenuViewModel();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Init();

            // GetWindow returns null when the control is not hosted in a window, and then no
            // window events are hooked.
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.LocationChanged += (s, e1) =>
                {
                    Popup.IsOpen = false;
                };

                window.SizeChanged += (s, e1) =>
                {
                    Popup.IsOpen = false;
                };

                window.IsVisibleChanged += (s, e1) =>
                {
                    // Hiding the window closes the popup, but showing the window again leaves a
                    // closed popup closed instead of reopening it.
                    Popup.IsOpen = Popup.IsOpen && (bool)e1.NewValue;
                };

                window.Deactivated += (s, e1) =>
                {
                    Popup.IsOpen = false;
                };
            }

            Messenger.Default.Register<CategoryChangedMessage>(this, CategoryChanged);
            Messenger.Default.Register<UIMessage>(this, UIHandler);
            Messenger.Default.Register<NeedToShowLogin>(this, OnLoginPressed);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<CategoryChangedMessage>(this, CategoryChanged);
            Messenger.Default.Unregister<UIMessage>(this, UIHandler);
            Messenger.Default.Unregister<NeedToShowLogin>(this, OnLoginPressed);
        }

        private void OnLoginPressed(NeedToShowLogin obj)
        {
            Popup.IsOpen = false;
        }

        private void CategoryChanged(CategoryChangedMessage message)
        {
            Popup.IsOpen = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Popup.IsOpen = !Popup.IsOpen;
        }

        /// <summary>
        /// Each listed event name closes the popup, and any other name is ignored;
        /// "ColorPicker_GotFocus" is the name the export panel sends when its paid-feature area is
        /// pressed.
        /// </summary>
        private void UIHandler(UIMessage message)
        {
            if (message.EventName == "ColorPicker_GotFocus")
            {
                Popup.IsOpen = false;
            }

            if (message.EventName == "SettingsButton_GotFocus")
            {
                Popup.IsOpen = false;
            }

            if (message.EventName == "SettingsButton_Click")
            {
                Popup.IsOpen = false;
            }

            if (message.EventName == "ContentGrid_PreviewMouseDown")
            {
                Popup.IsOpen = false;
            }

            if (message.EventName == "SearchGrid_PreviewMouseDown")
            {
                Popup.IsOpen = false;
            }

            if (message.EventName == "LockedSize_PreviewMouseDown")
            {
                Popup.IsOpen = false;
            }
        }
    }
}
