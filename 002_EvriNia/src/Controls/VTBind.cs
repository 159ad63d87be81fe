using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;

namespace EvriNia.Controls
{
    /// <summary>
    /// Attaches view models to views. In XAML, VTBind.Model names the view model type, which the
    /// container creates; in code, BindModel attaches a given instance. A ViewModelBase is loaded
    /// and unloaded with its view. A view bound again (reused by a template) takes the next model.
    /// </summary>
    public static class VTBind
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(Type), typeof(VTBind), new PropertyMetadata(null, OnModelChanged));

        private static readonly DependencyProperty BindModelProperty = DependencyProperty.RegisterAttached(
            "BindModel", typeof(object), typeof(VTBind));

        // the model the view's names are bound to
        private static readonly DependencyProperty BoundProperty = DependencyProperty.RegisterAttached(
            "Bound", typeof(object), typeof(VTBind));

        /// <summary>URL of the image an element shows through the URL cache.</summary>
        public static readonly DependencyProperty CachedSourceProperty = DependencyProperty.RegisterAttached(
            "CachedSource", typeof(string), typeof(VTBind), new PropertyMetadata(null, OnCachedSourceChanged));

        public static Type GetModel(DependencyObject element)
        {
            return (Type)element.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject element, Type value)
        {
            element.SetValue(ModelProperty, value);
        }

        public static string GetCachedSource(DependencyObject element)
        {
            return (string)element.GetValue(CachedSourceProperty);
        }

        public static void SetCachedSource(DependencyObject element, string value)
        {
            element.SetValue(CachedSourceProperty, value);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (FrameworkElement)d;
            if (e.NewValue == null || System.ComponentModel.DesignerProperties.GetIsInDesignMode(d))
                return;
            var model = IoC.GetInstance((Type)e.NewValue, null);
            // set on the root of a XAML file before its children are read: bound once they are
            view.SetValue(BindModelProperty, model);
            if (view.IsInitialized)
                BindModel(view, model);
            else
                view.Initialized += (s, a) => BindModel(view, model);
        }

        private static void OnCachedSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element != null && e.OldValue == null)
                new ImageSourceCacheWatchDog(IoC.Get<alroVel.Cache.dravivioURLCache>(), element);
        }

        public static void BindModel(this FrameworkElement view, object model)
        {
            view.SetValue(BindModelProperty, model);
            // called before InitializeComponent: the named elements exist only once the view is initialized
            if (!view.IsInitialized) { view.Initialized += (s, a) => BindModel(view, model); return; }
            var previous = view.GetValue(BoundProperty);
            if (previous == model)
                return;
            view.SetValue(BoundProperty, model);
            // a model handed as DataContext (inherited inside a template, or bound) stays handed, so that the view
            // follows the next one the template or binding gives it
            var binding = BindingOperations.GetBindingBase(view, FrameworkElement.DataContextProperty);
            var handed = view.DataContext == model && (binding != null
                || DependencyPropertyHelper.GetValueSource(view, FrameworkElement.DataContextProperty).BaseValueSource == BaseValueSource.Inherited);
            ViewModelBinder.Bind(model, view, null);
            if (handed && binding != null)
                view.SetBinding(FrameworkElement.DataContextProperty, binding);
            else if (handed)
                view.ClearValue(FrameworkElement.DataContextProperty);
            if (previous == null)
                EnsureLoading(view, () => view.GetValue(BoundProperty) as ViewModelBase);
            else if (view.IsLoaded)
            {
                // the view stays loaded for the next model: the one it showed is unloaded, the new one loaded
                (previous as ViewModelBase)?.Unload();
                Load(model as ViewModelBase);
            }
        }

        public static object GetBindModel(this FrameworkElement view)
        {
            return view.GetValue(BindModelProperty) ?? view.DataContext;
        }

        public static T GetBindModel<T>(this FrameworkElement view) where T : class
        {
            return GetBindModel(view) as T;
        }

        /// <summary>
        /// Loads the view model whenever the view is loaded and unloads it with the view; a view
        /// already loaded loads it at once.
        /// </summary>
        public static void EnsureLoading(FrameworkElement view, ViewModelBase model)
        {
            EnsureLoading(view, () => model);
        }

        // the model is the one given when the view loads or unloads (a view bound to the next model)
        private static void EnsureLoading(FrameworkElement view, Func<ViewModelBase> model)
        {
            view.Loaded += (s, e) => Load(model());
            view.Unloaded += (s, e) => model()?.Unload();
            if (view.IsLoaded)
                Load(model());
        }

        private static void Load(ViewModelBase model)
        {
            if (model != null && !model.IsLoaded)
                model.Load();
        }
    }
}
