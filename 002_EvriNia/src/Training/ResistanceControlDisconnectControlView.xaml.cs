using System.Windows.Controls;

namespace EvriNia.Training
{
    /// <summary>
    /// The warning of a rider whose trainer is disconnected; its view model is made with it.
    /// </summary>
    public partial class ResistanceControlDisconnectControlView : UserControl
    {
        public ResistanceControlDisconnectControlView()
        {
            InitializeComponent();
        }
    }
}
