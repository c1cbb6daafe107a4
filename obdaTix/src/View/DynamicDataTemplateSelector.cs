/*
 * Chooses a WPF data template for a Setting item by looking up a resource named after the item's
 * DisplayAs value.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace obdaTix.View
{
    public class DynamicDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(
          Object item, DependencyObject container)
        {
            FrameworkElement el = container as FrameworkElement;
            if (el != null && item != null && item is ViewModel.Setting)
            {
                ViewModel.Setting setting = item as ViewModel.Setting;
                // The key is DisplayAs plus "Template", so a value X looks up "XTemplate".
                // FindResource throws if no such key exists.
                return el.FindResource(setting.DisplayAs + "Template"
                  ) as DataTemplate;
            }

            // Reached for non-Setting items or non-FrameworkElement containers, so no template is
            // chosen.
            return null;
        }
    }
}
