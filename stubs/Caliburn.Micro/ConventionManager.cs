// Stand-in for Caliburn.Micro (not the library's code): the hooks applied to bindings made by convention.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ConventionManager
    {
        public static Action<Binding, Type, PropertyInfo> ApplyValidation = (binding, viewModelType, property) =>
        {
            if (typeof(System.ComponentModel.IDataErrorInfo).IsAssignableFrom(viewModelType))
                binding.ValidatesOnDataErrors = true;
        };

        public static Action<DependencyProperty, DependencyObject, Binding, PropertyInfo> ApplyUpdateSourceTrigger =
            (bindableProperty, element, binding, property) => { };
    }
}
