using System.Windows;
using System.Windows.Controls;
using alroVel.OnlineRace;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// Pre-training screen of an online race: the count-down to the start; the right bar enters
    /// the race.
    /// </summary>
    public partial class PretrainingView : UserControl, IHasRightBar
    {
        public PretrainingView(dravivioOnlineRace race)
        {
            InitializeComponent();
            VTBind.BindModel(this, new PretrainingViewModel(race));
        }

        public FrameworkElement RightBar
        {
            get { return new PretrainingRightBarView(); }
        }
    }
}
