using System.Windows.Controls;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// Shown in a race's training window when the end of the ride was not confirmed by the
    /// server: try again or leave.
    /// </summary>
    public partial class ConfirmEndView : UserControl
    {
        public ConfirmEndView()
        {
            InitializeComponent();
        }
    }
}
