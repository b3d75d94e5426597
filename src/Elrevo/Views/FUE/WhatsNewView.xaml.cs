/*
 * Code-behind for a bordered panel that recomputes its image height whenever the panel is resized.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    /// <summary>
    /// Interaction logic for WhatsNewView.xaml
    /// </summary>
    public partial class WhatsNewView : Border
    {
        public WhatsNewView()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }
        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The threshold test uses the new height, so a 470-high panel gives 100 and a 480-high
            // one gives 200.
            Img.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
