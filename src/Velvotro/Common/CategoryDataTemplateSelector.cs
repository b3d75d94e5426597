/*
 * Picks the item template for a category string: the free-category template when AppCore says the
 * category is free, otherwise the basic one.
 */
using System.Windows;
using System.Windows.Controls;
using Velvotro.Core;

namespace Velvotro.Common
{
    public class CategoryDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BasicTemplate { get; set; }
        public DataTemplate FreeTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A non-string item throws InvalidCastException.
            return AppCore.IsFreeCategory((string) item) ? this.FreeTemplate : this.BasicTemplate;
        }
    }
}
