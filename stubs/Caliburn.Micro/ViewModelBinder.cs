// Stand-in for Caliburn.Micro (not the library's code): binds a view to its view model by the names of the view's
// elements. An element named like a method of the model calls it when clicked (enabled by a Can<Name> property); an
// element named like a property binds its main property to it, through the ConventionManager hooks. A view bound again
// to another model (reused by a template) calls the new one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        // the model a view is bound to now (on the view); the view an element's click is hooked for (on the element)
        private static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(object), typeof(ViewModelBinder));
        private static readonly DependencyProperty HookedProperty = DependencyProperty.RegisterAttached("Hooked", typeof(object), typeof(ViewModelBinder));

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var element = view as FrameworkElement;
            if (element != null)
            {
                element.DataContext = viewModel;
                element.SetValue(TargetProperty, viewModel);
                foreach (var named in NamedElements(element))
                    BindElement(viewModel, element, named);
            }
            var viewAware = viewModel as IViewAware;
            if (viewAware != null)
                viewAware.AttachView(view, context);
        }

        private static IEnumerable<FrameworkElement> NamedElements(FrameworkElement root)
        {
            var queue = new Queue<object>(LogicalTreeHelper.GetChildren(root).Cast<object>());
            while (queue.Count > 0)
            {
                var element = queue.Dequeue() as FrameworkElement;
                if (element == null) continue;
                if (!string.IsNullOrEmpty(element.Name)) yield return element;
                // a nested user control binds its own model
                if (element is UserControl) continue;
                foreach (var child in LogicalTreeHelper.GetChildren(element)) queue.Enqueue(child);
            }
        }

        private static void BindElement(object viewModel, FrameworkElement view, FrameworkElement element)
        {
            var type = viewModel.GetType();
            var method = Method(type, element.Name);
            if (method != null)
            {
                var guard = type.GetProperty("Can" + element.Name);
                if (guard != null)
                    element.SetBinding(UIElement.IsEnabledProperty, new Binding(guard.Name));
                if (element.GetValue(HookedProperty) == view)
                    return;
                element.SetValue(HookedProperty, view);
                RoutedEventHandler invoke = (s, e) =>
                {
                    var target = view.GetValue(TargetProperty);
                    var current = Method(target.GetType(), element.Name);
                    if (current != null)
                        current.Invoke(target, current.GetParameters().Length == 0 ? new object[0] : new[] { ((FrameworkElement)e.OriginalSource).DataContext });
                };
                if (element is MenuItem) ((MenuItem)element).Click += invoke;
                else if (element is ButtonBase) ((ButtonBase)element).Click += invoke;
                return;
            }

            var property = type.GetProperty(element.Name);
            var bindable = property == null ? null : DefaultProperty(element);
            if (bindable == null || BindingOperations.IsDataBound(element, bindable))
                return;
            var binding = new Binding(property.Name)
            {
                Mode = property.CanWrite && property.GetSetMethod() != null && !bindable.ReadOnly ? BindingMode.TwoWay : BindingMode.OneWay
            };
            ConventionManager.ApplyValidation(binding, type, property);
            ConventionManager.ApplyUpdateSourceTrigger(bindable, element, binding, property);
            element.SetBinding(bindable, binding);
        }

        private static MethodInfo Method(Type type, string name)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsSpecialName);
        }

        private static DependencyProperty DefaultProperty(FrameworkElement element)
        {
            if (element is TextBox) return TextBox.TextProperty;
            if (element is TextBlock) return TextBlock.TextProperty;
            if (element is ToggleButton) return ToggleButton.IsCheckedProperty;
            if (element is ItemsControl) return ItemsControl.ItemsSourceProperty;
            if (element is ContentControl) return ContentControl.ContentProperty;
            if (element is RangeBase) return RangeBase.ValueProperty;
            if (element is Image) return Image.SourceProperty;
            return null;
        }
    }
}
