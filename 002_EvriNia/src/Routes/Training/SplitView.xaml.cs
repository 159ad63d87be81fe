/*
 * Code-behind for a WPF user control; its constructor only builds the XAML-defined content.
 */
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Routes.Training
{
    public partial class SplitView : UserControl
    {
        public SplitView()
        {
            InitializeComponent();
        }
    }
}
