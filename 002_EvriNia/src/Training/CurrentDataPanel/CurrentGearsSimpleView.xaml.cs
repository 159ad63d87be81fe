using System.Windows.Controls;

namespace EvriNia.Training.CurrentDataPanel
{
    /// <summary>
    /// The current gear as one short text (front-rear), its data context a CurrentGearsViewModel.
    /// </summary>
    public partial class CurrentGearsSimpleView : UserControl
    {
        public CurrentGearsSimpleView()
        {
            InitializeComponent();
        }

        public TextBlock TextBlock => text;
    }
}
