/*
 * Code-behind for a filter control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace EvriNia.Activities
{
    public partial class ActivitiesFilterView : UserControl
    {
        public ActivitiesFilterView()
        {
            InitializeComponent();
        }
    }
}
