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
    /// Small WPF helpers: theme resources, visibility, tree search and texts with links.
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
