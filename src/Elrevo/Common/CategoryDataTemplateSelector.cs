/*
 * Picks the item template for a category string: FreeTemplate when IsFreeCategory reports the
 * category as free, otherwise BasicTemplate. The item must be a string, or the cast throws.
 */
using System.Windows;
using System.Windows.Controls;
using Velvotro.Core;

namespace Elrevo.Common
{
    public class CategoryDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BasicTemplate { get; set; }
        public DataTemplate FreeTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return !Icons8Core.IsFreeCategory((string)item) ? BasicTemplate : FreeTemplate;
        }
    }
}
