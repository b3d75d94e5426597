/*
 * Binding converter that shows the title of the platform an icon belongs to, and null for any
 * value that is not an icon.
 */
using System;
using System.Globalization;
using Lunacy.Base;
using Lunacy.Converters;
using Lunacy.ViewModels;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.ViewModels.Converters
{
    public class IconPlatformNameConverter : OneWayValueConverter
    {
        public static IconPlatformNameConverter Instance { get; } = new IconPlatformNameConverter();

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is not IIconSvg iconSvg ? null : GetPlatformName(iconSvg);
        }

        /// <summary>
        /// Looks up the workspace's icon navigation on every call and asks it for the platform
        /// matching the icon's Platform id; a null icon, an empty id or an unknown id all yield
        /// null.
        /// </summary>
        public string GetPlatformName(IIconSvg iconSvg)
        {
            var nav = IoC.Get<WorkspaceViewModel>().IconsAsset.Icons.Model.Navigation;
            var id = iconSvg?.Platform;
            return string.IsNullOrEmpty(id) ? null : nav.TryGetPlatform(id)?.Title;
        }
    }
}
