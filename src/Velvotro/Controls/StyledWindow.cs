/*
 * Window base class that supplies minimize, maximize, restore and close commands and keeps
 * IsShowShadow in step with the window. Once the native handle exists, it is handed to
 * WindowMaximizingUtil. After that, state changes turn the shadow off when maximized, and size
 * changes outside the maximized state turn it off when the height matches the work area height.
 */
namespace Velvotro.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.CommandWpf;
    using Utils;
    using WindowStartupLocation = System.Windows.WindowStartupLocation;

    public class StyledWindow : Window
    {
        /// <summary>
        /// Whether the window shows its shadow; off while maximized or filling the work area height.
        /// </summary>
        public static readonly DependencyProperty IsShowShadowProperty = DependencyProperty.Register(
            "IsShowShadow", typeof(bool), typeof(StyledWindow), new PropertyMetadata(true));

        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        [Category("Parameter")]
        public bool IsShowShadow
        {
            get { return (bool)GetValue(IsShowShadowProperty); }
            set { SetValue(IsShowShadowProperty, value); }
        }

        #region Commands

        public ICommand MinimizeCommand { get; }

        public ICommand MaximizeCommand { get; }

        public ICommand RestoreCommand { get; }

        public ICommand CloseCommand { get; }

        #endregion

        #region Init

        public StyledWindow()
        {
            MinimizeCommand = new RelayCommand(() => { WindowState = WindowState.Minimized; }); ;
            MaximizeCommand = new RelayCommand(() => { WindowState = WindowState.Maximized; });
            RestoreCommand = new RelayCommand(() => { WindowState = WindowState.Normal; });
            // Closing only hides the window, so the same instance can be shown again.
            CloseCommand = new RelayCommand(Hide);

            SourceInitialized += OnSourceInitialized;
            SizeChanged += OnSizeChanged;
        }
        #endregion

        #region Methods

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState == WindowState.Maximized) return;
            // Both heights are truncated to int before comparing. For example, 1040.6 and 1040.0
            // both become 1040, so the shadow turns off.
            IsShowShadow = (int)Height != (int)SystemParameters.WorkArea.Height;
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // The handle is available only from SourceInitialized on, which is why this work waits
            // for that event.
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            WindowMaximizingUtil.Enable(hwnd);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Set before base.OnStateChanged, so the flag is already current when StateChanged
            // handlers run.
            IsShowShadow = WindowState != WindowState.Maximized;
            base.OnStateChanged(e);
        }
        #endregion
    }
}
