/*
 * Code-behind for a bordered panel that resizes its image each time the panel's size changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    public partial class DataBaseNotFoundView : Border
    {
        public DataBaseNotFoundView()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Panels under 480 high get a 100-high image, others 200.
            Img.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
