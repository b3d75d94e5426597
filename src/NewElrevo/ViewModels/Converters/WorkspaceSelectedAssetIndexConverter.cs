/*
 * Maps between a workspace asset and its position in the workspace's asset collection, so a
 * binding can select assets by index in both directions.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Lunacy.Base;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.ViewModels.Converters
{
    public class WorkspaceSelectedAssetIndexConverter : IValueConverter
    {
        public static WorkspaceSelectedAssetIndexConverter Instance { get; } = new WorkspaceSelectedAssetIndexConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not assets map to index 0.
            return value is not IWorkspaceAsset asset ? 0 : IoC.Get<WorkspaceViewModel>().AssetsCollection.IndexOf(asset);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not an int falls back to the icons asset.
            return value is int index ? IoC.Get<WorkspaceViewModel>().AssetsCollection[index] : IoC.Get<WorkspaceViewModel>().IconsAsset;
        }
    }
}
