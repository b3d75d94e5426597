/*
 * Code-behind for a bordered panel that switches its image between two heights as the panel
 * resizes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    /// <summary>
    /// Interaction logic for NewsView.xaml
    /// </summary>
    public partial class NewsView : Border
    {
        public NewsView()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }
        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For example, a 400-high panel gives 100 and a 600-high one 200.
            Img.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
