/*
 * Code-behind for a bordered panel whose image height follows the panel's own height through a
 * SizeChanged handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    /// <summary>
    /// Interaction logic for ClipboardFailedView.xaml
    /// </summary>
    public partial class ClipboardFailedView : Border
    {
        public ClipboardFailedView()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The cutoff is strict: 479 high gives 100, exactly 480 gives 200.
            Img.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
