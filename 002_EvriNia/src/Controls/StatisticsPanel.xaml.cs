/*
 * A WPF user control that holds a StatisticsViewModel in its Data dependency property and raises a
 * bubbling Close routed event whenever Button_Click runs, so an enclosing element can dismiss it.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Extensions;

namespace EvriNia.Controls
{
    /// <summary>
    /// Класс интерактивной логики для StatisticsPanel.xaml
    /// </summary>
    public partial class StatisticsPanel : UserControl
    {
        /// <summary>
        /// Registered without metadata, so Data stays null until a binding or caller sets it.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(nameof(StatisticsPanel.Data), typeof(StatisticsViewModel), typeof(StatisticsPanel));

        public StatisticsViewModel Data
        {
            get { return (StatisticsViewModel)GetValue(StatisticsPanel.DataProperty); }
            set { SetValue(StatisticsPanel.DataProperty, value); }
        }

        public StatisticsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bubble routing lets any ancestor element handle Close.
        /// </summary>
        public static readonly RoutedEvent CloseEvent = EventManager.RegisterRoutedEvent(nameof(StatisticsPanel.Close),
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StatisticsPanel));
        public event RoutedEventHandler Close { add => AddHandler(CloseEvent, value); remove => RemoveHandler(CloseEvent, value); }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The args carry no source, so RaiseEvent marks this control as the source.
            RaiseEvent(new RoutedEventArgs(CloseEvent));
        }
    }
}
