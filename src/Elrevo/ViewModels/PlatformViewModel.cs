/*
 * Pairs an IconStyleType with its display name, which is computed once by GetName; ToString
 * returns that name, so any text rendering of the object shows it.
 */
using Velvotro.Icons.Common.Enums;

namespace Elrevo.ViewModels
{
    public class PlatformViewModel
    {
        public IconStyleType PlatformType { get; }
        public string Title { get; }

        public PlatformViewModel(IconStyleType platformType)
        {
            PlatformType = platformType;
            Title = platformType.GetName();
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
