/*
 * Code-behind of the view switch user control; it does nothing beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace EvriNia.Routes.Training {
    /// <summary>
    /// Interaktionslogik für ViewSwitchView.xaml
    /// </summary>
    public partial class ViewSwitchView : UserControl {
        public ViewSwitchView() {
            InitializeComponent();
        }
    }
}
