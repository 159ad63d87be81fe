using System.Windows.Controls;

namespace EvriNia.Activities
{
    /// <summary>
    /// Graph tab of an activity.
    /// </summary>
    public partial class GraphPageView : UserControl
    {
        public GraphPageView()
        {
            InitializeComponent();
        }
    }
}
