using System.Windows.Controls;

namespace EvriNia.Settings
{
    /// <summary>
    /// General settings, bound to the program's own settings (saved on exit).
    /// </summary>
    public partial class GeneralView : UserControl
    {
        public GeneralView()
        {
            InitializeComponent();
        }
    }
}
