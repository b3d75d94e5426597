/*
 * Immutable message naming the chosen platform and category. ExportMenuControl closes its popup on
 * receipt without reading either field.
 */
namespace Velvotro.Messages
{
    using Core.Enums;

    public sealed class CategoryChangedMessage
    {
        public readonly PlatformType SelectedPlatform;
        public readonly string SelectedCategory;

        public CategoryChangedMessage(PlatformType selectedPlatform, string selectedCategory)
        {
            SelectedPlatform = selectedPlatform;
            SelectedCategory = selectedCategory;
        }
    }
}
