using System.Windows.Controls;

namespace EvriNia.Activities
{
    /// <summary>
    /// Results of the online race an activity was ridden in.
    /// </summary>
    public partial class OnlineResultsView : UserControl
    {
        public OnlineResultsView()
        {
            InitializeComponent();
        }
    }
}
