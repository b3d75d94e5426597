/*
 * Base window that exposes minimize, maximize, restore and close as bindable commands. It also
 * keeps an IsShowShadow flag for the template: off when the window is maximized or its height
 * matches the work area height, on otherwise. The close command only hides the window. Once the
 * native handle exists, it is passed to WindowMaximizingUtil.Enable.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Lunacy.Mvvm;
using Elrevo.Utils;

namespace Elrevo.Controls
{
    public class StyledWindow : Window
    {
        [Bindable(true)]
        [Category("Parameter")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public bool IsShowShadow
        {
            get => (bool)GetValue(IsShowShadowProperty);
            set => SetValue(IsShowShadowProperty, value);
        }

        public static readonly DependencyProperty IsShowShadowProperty =
            DependencyProperty.Register("IsShowShadow", typeof(bool), typeof(StyledWindow),
                new PropertyMetadata(true));

        public ICommand MinimizeCommand { get; }
        public ICommand MaximizeCommand { get; }
        public ICommand RestoreCommand { get; }
        public ICommand CloseCommand { get; }

        public StyledWindow()
        {
            MinimizeCommand = new RelayCommand(() => WindowState = WindowState.Minimized);
            MaximizeCommand = new RelayCommand(() => WindowState = WindowState.Maximized);
            RestoreCommand = new RelayCommand(() => WindowState = WindowState.Normal);
            CloseCommand = new RelayCommand(Hide);
            SourceInitialized += OnSourceInitialized;
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                return;

            // Both heights are truncated to whole pixels before comparing, so a 1040.6-pixel
            // window on a 1040-pixel work area counts as full height and loses its shadow.
            IsShowShadow = (int)Height != (int)SystemParameters.WorkArea.Height;
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // The window handle exists only after SourceInitialized, which is why this runs from
            // that event and not from the constructor.
            var handle = new WindowInteropHelper(this).Handle;

            WindowMaximizingUtil.Enable(handle);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            IsShowShadow = WindowState != WindowState.Maximized;

            base.OnStateChanged(e);
        }
    }
}
