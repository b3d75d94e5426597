/*
 * Pairs a PlatformType value with its display name, which comes from the DisplayNameAttribute on
 * that enum value. ToString returns that name, so controls that show items as text display it.
 */
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Extensions;

namespace Velvotro.ViewModels
{
    public class PlatformViewModel
    {
        public PlatformType PlatformType { get; }
        public string Title { get; }

        public PlatformViewModel(PlatformType platformType)
        {
            PlatformType = platformType;
            Title = platformType.GetName<DisplayNameAttribute>();
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
