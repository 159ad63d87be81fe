/*
 * Forwards the control's Loaded and Unloaded events to its bound MyListFilterViewModel, which
 * VTBind.GetBindModel returns.
 */
using System.Windows.Controls;

namespace EvriNia.Workouts {
    /// <summary>
    /// Interaction logic for MyListFilterView.xaml
    /// </summary>
    public partial class MyListFilterView : UserControl
    {
        public MyListFilterView()
        {
            InitializeComponent();
            // The model is fetched at each event, not cached, so whichever model is bound at that
            // moment gets the call.
            Loaded += (s, e) => ((MyListFilterViewModel)EvriNia.Controls.VTBind.GetBindModel(this)).Loaded();
            Unloaded += (s, e) => ((MyListFilterViewModel)EvriNia.Controls.VTBind.GetBindModel(this)).Unloaded();
        }
    }
}
