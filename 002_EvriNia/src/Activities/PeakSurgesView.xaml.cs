using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Activities
{
    /// <summary>
    /// Power peaks and surges of an activity; the model listens while the tab is shown.
    /// </summary>
    public partial class PeakSurgesView : UserControl
    {
        public PeakSurgesView()
        {
            InitializeComponent();
            var model = new PeakSurgesViewModel();
            VTBind.BindModel(this, model);
            Loaded += (s, e) => model.Subscribe();
            Unloaded += (s, e) => model.Unsubscribe();
        }
    }
}
