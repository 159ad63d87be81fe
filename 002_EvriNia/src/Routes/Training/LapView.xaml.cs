using System.Windows.Controls;
using System.Windows;
using AutoMapper;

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
