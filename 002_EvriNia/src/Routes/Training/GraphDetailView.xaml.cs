/*
 * Code-behind for the full-size graph view: double-clicking the plot restores every axis to its
 * default range, and the close button hands off to the bound view model.
 */
using OxyPlot;
using OxyPlot.Wpf;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for GraphDetailView.xaml
    /// </summary>
    public partial class GraphDetailView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GraphDetailView() => InitializeComponent();
        

        private void Graph_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) => Graph.ResetAllAxes();

        /// <summary>
        /// DataContext must be a GraphDetailViewModel; any other type throws an
        /// InvalidCastException.
        /// </summary>
        private void Close_Click(object sender, System.Windows.RoutedEventArgs e) => ((GraphDetailViewModel)DataContext).Close();
    }
}
