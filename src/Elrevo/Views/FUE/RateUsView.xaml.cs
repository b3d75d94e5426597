/*
 * Code-behind for a bordered panel that adapts its image height to the panel's height.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    /// <summary>
    /// Interaction logic for RateUsView.xaml
    /// </summary>
    public partial class RateUsView : Border
    {
        public RateUsView()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A panel 300 high gets a 100-high image, and one 500 high gets 200.
            Img.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
