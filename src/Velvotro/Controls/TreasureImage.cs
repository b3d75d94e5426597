/*
 * Image that begins the TreasureStory storyboard from the application resources each time it
 * becomes visible. Becoming hidden does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvotro.Controls
{
    public class TreasureImage : Image
    {
        public TreasureImage()
        {
            this.IsVisibleChanged += TreasureControl_IsVisibleChanged;
        }

        private void TreasureControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
                this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)
                    Application.Current.Resources["TreasureStory"]);
        }
    }
}
