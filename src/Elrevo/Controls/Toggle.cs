/*
 * CheckBox that, after loading, flips IsChecked and then flips it back, 20 ms and then 10 ms
 * later. It ends on its starting value, so the checked state is applied once more after load. A
 * null IsChecked stays null, because negating a null bool? gives null.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Controls
{
    public class Toggle : CheckBox
    {
        public Toggle()
        {
            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            await Task.Delay(20);
            IsChecked = !IsChecked;
            await Task.Delay(10);
            IsChecked = !IsChecked;
        }

        public bool SkipAnimation
        {
            get => (bool)GetValue(SkipAnimationProperty);
            set => SetValue(SkipAnimationProperty, value);
        }

        public static readonly DependencyProperty SkipAnimationProperty =
            DependencyProperty.Register("SkipAnimation", typeof(bool), typeof(Toggle), new PropertyMetadata(false));
    }
}
