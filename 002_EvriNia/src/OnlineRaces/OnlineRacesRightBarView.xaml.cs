using System.Windows.Controls;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// Right bar of the online races: creating a race on the web site.
    /// </summary>
    public partial class OnlineRacesRightBarView : UserControl
    {
        public OnlineRacesRightBarView()
        {
            InitializeComponent();
        }
    }
}
