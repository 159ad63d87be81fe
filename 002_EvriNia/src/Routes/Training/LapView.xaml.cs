using System.Windows.Controls;
using System.Windows;
using AutoMapper;
using EvriNia.Controls;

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
            // The popup's model hears SetLapViewMessage while the view is loaded; the training
            // view shows it while a new lap is announced.
            var model = new LapViewModel();
            this.BindModel(model);
            Loaded += (s, e) => model.Subscribe();
            Unloaded += (s, e) => model.Unsubscribe();
        }
    }
}
