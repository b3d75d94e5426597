/*
 * Code-behind for a bordered panel that shrinks its two images when the panel itself is short.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    /// <summary>
    /// Interaction logic for CheckForUpdatesView.xaml
    /// </summary>
    public partial class CheckForUpdatesView : Border
    {
        public CheckForUpdatesView()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both images share one height: a panel 479 high gives 100, while 480 or taller gives
            // 200.
            Img1.Height = Img2.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
