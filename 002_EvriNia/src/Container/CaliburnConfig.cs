/*
 * Overrides Caliburn.Micro's binding conventions: every convention-made binding reports validation
 * errors from exceptions and data-error interfaces, and updates its source on every property
 * change. Text boxes wait for a pause in typing first. This must run before views are bound.
 */
using Caliburn.Micro;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvriNia.Container
{
    internal static class CaliburnConfig
    {
        internal static void Configure()
        {
            ConventionManager.ApplyValidation = (Binding binding, System.Type viewModelType, PropertyInfo property) =>
            {
                binding.NotifyOnValidationError = true;
                binding.ValidatesOnExceptions = true;
                binding.ValidatesOnDataErrors = true;
            };

            ConventionManager.ApplyUpdateSourceTrigger = (DependencyProperty bindableProperty, DependencyObject element, Binding binding, PropertyInfo propertyInfo) =>
            {
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                var box = (element as TextBox);
                if (box != null)
                    binding.Delay = 200;
            };
        }
    }
}
