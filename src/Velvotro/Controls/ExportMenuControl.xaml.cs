// ReSharper disable ExplicitCallerInfoArgument
namespace Velvotro.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Core;
    using Messages;
    using ViewModels.ExportMenu;

    /// <summary>
    /// Interaction logic for ExportMenuControl.xaml
    /// </summary>
    public partial class ExportMenuControl : Grid
    {
        /// <summary>
        /// Set once in the constructor and used as DataContext.
        /// </summary>
        public ExportMenuViewModel ViewModel { get; }

        #region Init

        public ExportMenuControl()
        {
            InitializeComponent();
            DataContext = ViewModel = new ExportMenuViewModel();
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Runs on each Loaded. The popup closes when the host window moves, resizes or
        /// deactivates. The subscriptions added here are removed in UserControl_Unloaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Init();

            var w = Window.GetWindow(this);
            if (w != null)
            {
                w.LocationChanged += (s, e1) => { Popup.IsOpen = false; };
                w.SizeChanged += (s, e1) => { Popup.IsOpen = false; };
                // Keeps the popup open only if it was already open and the window became visible,
                // so hiding the window always closes it.
                w.IsVisibleChanged += (s, e1) => { Popup.IsOpen = Popup.IsOpen && (bool)e1.NewValue; };
                w.Deactivated += (s, e1) => { Popup.IsOpen = false; };
            }

            // The NoReceive calls in UserControl_Unloaded pass the same message types with this
            // control as the key.
            AppCore.Post.Receive<CategoryChangedMessage>(this, CategoryChanged);
            AppCore.Post.Receive<UIMessage>(this, UIHandler);
            AppCore.Post.Receive<NeedToShowLogin>(this, OnLoginPressed);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            AppCore.Post.NoReceive<CategoryChangedMessage>(this);
            AppCore.Post.NoReceive<UIMessage>(this);
            AppCore.Post.NoReceive<NeedToShowLogin>(this);
        }

        /// <summary>
        /// A login request or a category change closes the popup; the message contents are not
        /// read.
        /// </summary>
        private void OnLoginPressed(NeedToShowLogin obj)
        {
            Popup.IsOpen = false;
        }

        private void CategoryChanged(CategoryChangedMessage message)
        {
            Popup.IsOpen = false;
        }

        /// <summary>
        /// Toggles the popup: open becomes closed and closed becomes open.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Popup.IsOpen = !Popup.IsOpen;
        }

        /// <summary>
        /// Closes the popup for any of six event names, compared exactly with ==. Any other name
        /// leaves the popup as it is.
        /// </summary>
        private void UIHandler(UIMessage message)
        {
            if (message.EventName == "ColorPicker_GotFocus")
                Popup.IsOpen = false;

            if (message.EventName == "SettingsButton_GotFocus")
                Popup.IsOpen = false;

            if (message.EventName == "SettingsButton_Click")
                Popup.IsOpen = false;

            if (message.EventName == "ContentGrid_PreviewMouseDown")
                Popup.IsOpen = false;

            if (message.EventName == "SearchGrid_PreviewMouseDown")
                Popup.IsOpen = false;

            if (message.EventName == "LockedSize_PreviewMouseDown")
                Popup.IsOpen = false;
        }
        #endregion
    }
}
