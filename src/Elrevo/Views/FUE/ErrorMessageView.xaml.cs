/*
 * Code-behind for a bordered panel that picks one of two image heights from the panel's current
 * height.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    /// <summary>
    /// Interaction logic for ErrorMessageView.xaml
    /// </summary>
    public partial class ErrorMessageView : Border
    {
        public ErrorMessageView()
        {
            InitializeComponent();
            // Hooked after InitializeComponent, since the handler uses Img, which the XAML load
            // sets up.
            SizeChanged += OnSizeChanged;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Img.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
