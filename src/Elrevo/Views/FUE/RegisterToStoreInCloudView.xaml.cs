/*
 * Code-behind for a bordered panel that resizes its image between two fixed heights as the panel
 * changes size.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views.FUE
{
    /// <summary>
    /// Interaction logic for RegisterToStoreInCloudView.xaml
    /// </summary>
    public partial class RegisterToStoreInCloudView : Border
    {
        public RegisterToStoreInCloudView()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Heights below 480 select 100, so 479 gives 100 and 480 gives 200.
            Img.Height = e.NewSize.Height < 480 ? 100 : 200;
        }
    }
}
