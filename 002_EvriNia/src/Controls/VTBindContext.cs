using System.Windows;

namespace EvriNia.Controls
{
    /// <summary>
    /// AutoBind on a view shown through a data template binds the view model it gets as data
    /// context (names, loading with the view).
    /// </summary>
    public static class VTBindContext
    {
        public static readonly DependencyProperty AutoBindProperty = DependencyProperty.RegisterAttached(
            "AutoBind", typeof(bool), typeof(VTBindContext), new PropertyMetadata(false, OnAutoBindChanged));

        public static bool GetAutoBind(DependencyObject element) => (bool)element.GetValue(AutoBindProperty);

        public static void SetAutoBind(DependencyObject element, bool value) => element.SetValue(AutoBindProperty, value);

        private static void OnAutoBindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as FrameworkElement;
            if (view == null || !(bool)e.NewValue)
                return;
            view.DataContextChanged += (s, a) =>
            {
                if (a.NewValue != null)
                    view.BindModel(a.NewValue);
            };
            if (view.DataContext != null)
                view.BindModel(view.DataContext);
        }
    }
}
