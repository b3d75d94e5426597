/*
 * Code-behind for a bordered panel whose image shrinks from 200 to 100 on short panels.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    /// <summary>
    /// Interaction logic for PaidIconView.xaml
    /// </summary>
    public partial class PaidIconView : Border
    {
        public PaidIconView()
        {
            InitializeComponent();
            // Registered after InitializeComponent so that Img exists before the first SizeChanged
            // call.
            SizeChanged += OnSizeChanged;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Img.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
