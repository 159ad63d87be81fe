using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace EvriNia.Helper
{
    /// <summary>
    /// Small WPF helpers: theme resources, visibility, tree search, detaching an element and texts
    /// with links.
    /// </summary>
    public static class UIHelper
    {
        private static readonly Regex Link = new Regex("<a\\s+href=\"([^\"]*)\"\\s*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>A theme resource of the application by key (see App.xaml).</summary>
        public static T GetResource<T>(string key)
        {
            return (T)Application.Current.FindResource(key);
        }

        public static Visibility BoolToVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>True when a binding gave no value: null or DependencyProperty.UnsetValue.</summary>
        public static bool IsValueSet(object value)
        {
            return value == null || value == DependencyProperty.UnsetValue;
        }

        /// <summary>The nearest parent of type T, through the visual, else the logical tree.</summary>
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

        /// <summary>The nearest visual parent of type T (with the name, when one is given).</summary>
        public static T TryFindParent<T>(DependencyObject child, string name) where T : FrameworkElement
        {
            var parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null)
            {
                var found = parent as T;
                if (found != null && (name == null || found.Name == name))
                    return found;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        public static TabItem FindTabItemByName(TabControl tabControl, string name)
        {
            return tabControl.Items.OfType<TabItem>().FirstOrDefault(t => t.Name == name);
        }

        /// <summary>A wrapping text block of the text, its &lt;a href="..."&gt; links opened in the browser.</summary>
        public static TextBlock CreateHtmlTextBlock(string html)
        {
            var block = new TextBlock { TextWrapping = TextWrapping.Wrap };
            int at = 0;
            foreach (Match m in Link.Matches(html))
            {
                block.Inlines.Add(new Run(html.Substring(at, m.Index - at)));
                var url = m.Groups[1].Value;
                block.Inlines.Add(CreateLink(m.Groups[2].Value, () => OpenUriHelper.Open(url)));
                at = m.Index + m.Length;
            }
            block.Inlines.Add(new Run(html.Substring(at)));
            return block;
        }

        /// <summary>The text followed by a link that runs the action.</summary>
        public static TextBlock CreateHtmlTextBlockWithGoToAction(string text, string linkText, Action action)
        {
            var block = CreateHtmlTextBlock(text + " ");
            block.Inlines.Add(CreateLink(linkText, action));
            return block;
        }

        private static Hyperlink CreateLink(string text, Action action)
        {
            var link = new Hyperlink(new Run(text));
            link.Click += (s, e) => action();
            return link;
        }
    }
}
