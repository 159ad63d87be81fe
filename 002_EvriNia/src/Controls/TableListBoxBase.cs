/*
 * Base UserControl with an AsTable flag; every change of that flag calls CloseDetail, which
 * derived controls must override because the base version throws.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Controls
{
    public class TableListBoxBase : UserControl
    {
        /// <summary>
        /// No default is given, so AsTable starts false and the callback runs only on a later
        /// change.
        /// </summary>
        public static readonly DependencyProperty AsTableProperty =
            DependencyProperty.Register("AsTable", typeof (bool), typeof (TableListBoxBase),
                                        new PropertyMetadata(AsTableChanged));

        public bool AsTable
        {
            get { return (bool) GetValue(AsTableProperty); }
            set { SetValue(AsTableProperty, value); }
        }

        static void AsTableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TableListBoxBase) d).CloseDetail();
        }

        public virtual void CloseDetail()
        {
            throw new System.Exception("Override in derived class");
        }
    }
}
