/*
 * Code-behind for the compact graph view: the plot keeps its mouse interaction, but some default
 * keyboard shortcuts are removed, and double-clicking restores the axes.
 */
using OxyPlot;
using OxyPlot.Wpf;
using System.Windows.Controls;
using System.Windows.Input;


namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for GraphMiniView.xaml
    /// </summary>
    public partial class GraphMiniView : UserControl
    {
        /// <summary>
        /// Constructor of <see cref="GraphMiniView"/>
        /// </summary>
        public GraphMiniView()
        {
            // InitializeComponent must run first so that Graph exists before its controller is
            // changed.
            InitializeComponent();

            // Unbind keyboard defaults
            Graph.ActualController.Unbind(new OxyKeyGesture(OxyKey.Add));
            // Removes the Add and Subtract key bindings from the plot's default controller.
            Graph.ActualController.Unbind(new OxyKeyGesture(OxyKey.Subtract));
            Graph.ActualController.Unbind(new OxyKeyGesture(OxyKey.Left));
            // Removes the Left and Right arrow key bindings in the same way.
            Graph.ActualController.Unbind(new OxyKeyGesture(OxyKey.Right));
        }


        /// <summary>
        /// Undoes any zoom or pan made with the mouse.
        /// </summary>
        private void Graph_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) => Graph.ResetAllAxes();
    }
}
