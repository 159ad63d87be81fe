using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvriNia.Helper
{
    /// <summary>
    /// Small helpers for views: visibility from a flag, theme resources, detaching an element.
    /// </summary>
    public static class UIHelper
    {
        public static Visibility BoolToVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public static T GetResource<T>(string key)
        {
            return (T)Application.Current.FindResource(key);
        }

        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = child == null ? null : (VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child));
            return parent == null ? null : parent as T ?? TryFindParent<T>(parent);
        }

        /// <summary>
        /// Takes the element out of the panel, content control or decorator that holds it.
        /// </summary>
        public static void RemoveFromParent(this FrameworkElement element)
        {
            var parent = element.Parent;
            if (parent is Panel)
                ((Panel)parent).Children.Remove(element);
            else if (parent is ContentControl)
                ((ContentControl)parent).Content = null;
            else if (parent is ContentPresenter)
                ((ContentPresenter)parent).Content = null;
            else if (parent is Decorator)
                ((Decorator)parent).Child = null;
        }
    }
}
