using System.Windows.Controls;

namespace EvriNia.Dashboard
{
    /// <summary>
    /// Interaction logic for TopbarView.xaml.cs
    /// </summary>
    public partial class TopBarView : UserControl
    {
        /// <summary>
        /// Only loads the XAML markup; this view adds no handlers of its own.
        /// </summary>
        public TopBarView()
        {
            InitializeComponent();
        }
    }
}
