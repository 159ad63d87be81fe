using System.Windows.Controls;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    ///     Interaction logic for MyRacesView.xaml
    /// </summary>
    public partial class MyRacesView : UserControl
    {
        public MyRacesView()
        {
            InitializeComponent();
        }
    }
}
