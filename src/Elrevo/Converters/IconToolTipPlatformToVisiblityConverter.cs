/*
 * Visible only when the bound style is not Free while the core's current platform is Free. The
 * platform is read from static state at conversion time, so a change to it alone does not rerun
 * the binding.
 */
using System;
using System.Globalization;
using System.Windows;
using Velvotro.Core;
using Velvotro.Icons.Common.Enums;
using Elrevo.Converters.Base;

namespace Elrevo.Converters
{
    public sealed class IconToolTipPlatformToVisiblityConverter : OneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is IconStyleType val && val != IconStyleType.Free && Icons8Core.CurrentPlatform == IconStyleType.Free) ?
                Visibility.Visible : Visibility.Collapsed;
        }
    }
}
