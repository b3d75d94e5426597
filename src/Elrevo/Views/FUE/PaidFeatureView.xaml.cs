/*
 * Code-behind for a bordered panel that sets its image height from the panel's height on each
 * resize.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    /// <summary>
    /// Interaction logic for PaidFeatureView.xaml
    /// </summary>
    public partial class PaidFeatureView : Border
    {
        public PaidFeatureView()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only two outcomes exist: 100 below 480 high, 200 at 480 and above.
            Img.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
