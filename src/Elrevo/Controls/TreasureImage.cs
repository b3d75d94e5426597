/*
 * Image that starts the application-level "TreasureStory" storyboard each time it becomes visible;
 * becoming hidden does not stop it, and a resource under that key that is not a Storyboard makes
 * the cast throw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Elrevo.Controls
{
    public class TreasureImage : Image
    {
        public TreasureImage()
        {
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(TreasureControl_IsVisibleChanged);
        }

        private void TreasureControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                this.BeginStoryboard((Storyboard)Application.Current.Resources["TreasureStory"]);
            }
        }
    }
}
