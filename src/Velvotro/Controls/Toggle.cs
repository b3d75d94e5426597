/*
 * CheckBox that sets its SkipAnimation dependency property for roughly ten milliseconds after the
 * first Loaded event and then clears it. The handler unsubscribes itself, so a later reload does
 * not set the flag again.
 */
namespace Velvotro.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Threading.Tasks;

    public class Toggle : CheckBox
    {
        public Toggle()
        {
            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            SkipAnimation = true;
            await Task.Delay(10);
            SkipAnimation = false;
        }

        public static readonly DependencyProperty SkipAnimationProperty = DependencyProperty.Register("SkipAnimation", typeof(bool), typeof(Toggle), new PropertyMetadata(default(bool)));

        public bool SkipAnimation
        {
            get { return (bool)GetValue(SkipAnimationProperty); }
            set { SetValue(SkipAnimationProperty, value); }
        }
    }
}
