using System.Windows.Controls;

namespace EvriNia.RightBar
{
    /// <summary>
    /// The default right bar: latest activities, notifications and friends.
    /// </summary>
    public partial class RightBarView : UserControl
    {
        public RightBarView()
        {
            InitializeComponent();
        }
    }
}
