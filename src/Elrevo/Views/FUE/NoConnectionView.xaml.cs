/*
 * Code-behind for a bordered panel that halves its image height when the panel is shorter than
 * 480.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    /// <summary>
    /// Interaction logic for NoConnectionView.xaml
    /// </summary>
    public partial class NoConnectionView : Border
    {
        public NoConnectionView()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The new height comes from e.NewSize, so 479 gives 100 and 480 gives 200.
            Img.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
