using System.Windows.Controls;
using alroVel.Simulation.Model;
using System.Windows;
using AutoMapper;
using alroVel.Simulation;
using alroVel.Utils.Extensions;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for LapView.xaml
    /// </summary>
    public partial class LapView : UserControl
    {
        public LapView()
        {
            // Loads the layout from LapView.xaml; must run before any child element is touched.
            InitializeComponent();
        }
    }
}
