/*
 * Code-behind for a right-bar control that binds a view model built from the given activity before
 * loading its XAML.
 */
using System.Windows.Controls;
using alroVel.Activity;
using EvriNia.Controls;

namespace EvriNia.Activities
{
    public partial class ActivityRightBarView : UserControl
    {
        public ActivityRightBarView(dravivioActivity activity)
        {
            VTBind.BindModel(this, new ActivityRightBarViewModel(activity));

            InitializeComponent();
        }
    }
}
